namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Allows extension methods to be declared.
	/// </summary>
	public class ExtensionAttribute : System.Attribute
	{
	}
}
