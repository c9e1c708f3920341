/*
 * A phone number paired with a kind of address, whose values run from 0 to 6.
 */
namespace Microsoft.Wireless
{
	public enum AddressType : int
	{
		Unknown = 0x00000000,
		International = 0x00000001,
		National = 0x00000002,
		NetworkSpecific = 0x00000003,
		Subscriber = 0x00000004,
		Alphanumeric = 0x00000005,
		Abbreviated = 0x00000006
	}

	public struct PhoneAddress
	{
		public AddressType AddressType;
		public string Address;
	}
}
