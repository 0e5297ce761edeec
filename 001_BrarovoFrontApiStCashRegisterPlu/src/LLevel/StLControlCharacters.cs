/*
 * Single-byte control codes exchanged with the device, plus an UNKNOWN marker at 0xFF.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin.LLevel
{
    public enum StLControlCharacters : byte
    {
        STX = 0x02,
        ENQ = 0x05,
        ACK = 0x06,
        NAK = 0x15,
        UNKNOWN = 0xFF
    }
}
