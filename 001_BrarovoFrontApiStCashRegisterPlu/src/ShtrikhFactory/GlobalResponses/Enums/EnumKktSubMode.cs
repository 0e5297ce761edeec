/*
 * Submode reported next to the mode, mostly about paper. Values 0x00–0x05 are consecutive codes,
 * not flags.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumKktSubMode : byte
    {
        PaperPresent = 0x00,
        PassiveNoPaper = 0x01,
        ActiveNoPaper = 0x02,
        AfterActiveNoPaper = 0x03,
        PrintingFiscalReports = 0x04,
        PrintingOperation = 0x05
    }
}
