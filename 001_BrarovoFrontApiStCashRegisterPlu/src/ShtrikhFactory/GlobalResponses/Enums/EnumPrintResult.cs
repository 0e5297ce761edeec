/*
 * Outcome of the last print as one byte. Codes 3 and 4 have no names.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumPrintResult : byte
    {
        Success = 0x00,
        PaperTear = 0x01,
        PrinterError = 0x02,
        Printing = 0x05
    }
}
