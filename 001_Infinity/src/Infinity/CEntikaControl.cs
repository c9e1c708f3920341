/*
 * Shared enums, a phone address struct and the event delegate types used by controls in the
 * Infinity UI. Most delegates take only the sender. MouseDown and MouseUp also carry Windows Forms
 * mouse arguments and a Movable flag, while InCallChangedHandler and SubPageChangedHandler take
 * nothing.
 */
namespace Infinity
{
	public enum TextHAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2
	}

	public enum WallpaperMode
	{
		Smart = 0,
		Stretched = 1,
		Centered = 2,
		Tiled = 3
	}

	public enum TextVAlignment
	{
		Top = 0,
		Middle = 1,
		Bottom = 2
	}

	/// <summary>
	/// Same numeric values as Microsoft.Wireless.AddressType, so a cast between the two keeps each
	/// kind.
	/// </summary>
	public enum AddressType : int
	{
		Unknown = 0,
		International = 1,
		National = 2,
		NetworkSpecific = 3,
		Subscriber = 4,
		Alphanumeric = 5,
		Abbreviated = 6
	}

	public struct PhoneAddress
	{
		public AddressType AddressType;
		public string Address;
	}

	public delegate void ChangedEventHandler(object sender);
	/// <summary>
	/// The signature CCheckbox.CheckedChanged is raised with, passing the checkbox itself.
	/// </summary>
	public delegate void CheckedChangedHandler(object sender);
	public delegate void GotFocusHandler(object sender);
	public delegate void HeightChangedHandler(object sender);
	public delegate void InCallChangedHandler();
	public delegate void LostFocusHandler(object sender);
	public delegate void MouseDownHandler(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable);
	public delegate void MouseUpHandler(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable);
	public delegate void PositionChangedHandler(object sender);
	public delegate void SizeChangedHandler(object sender);
	public delegate void SubPageChangedHandler();
	public delegate void TextChangedHandler(object sender);
	public delegate void ValueChangedHandler(object sender);
	public delegate void VisibilityHandler(object sender);
}
