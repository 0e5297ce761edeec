/*
 * Declares an enumeration with a synchronous and an asynchronous reading mode.
 */
namespace RJCP.IO.Ports
{
	public enum SerialPortReadingModeValues
	{
		/// <summary>
		/// Zero, so this is the default value of an unset field.
		/// </summary>
		Synchronous = 0,
		Asynchronous = 1
	}
}
