/*
 * Selects how the device is reached: over Lan or over RsUsb.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin
{
	public enum EnumConnectionType {
		Lan, 
		RsUsb
	}
}
