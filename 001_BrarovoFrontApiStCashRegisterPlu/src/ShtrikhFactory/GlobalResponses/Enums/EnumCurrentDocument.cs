/*
 * Codes for the fiscal document currently open, as carried in IFnStatusResponse.CurrentDocument.
 * There is no [Flags] attribute, so 0x11 is its own value and not FiscalModeCloseReport combined
 * with FiscalizationReport.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumCurrentDocument : byte
    {
        NoDocument = 0x00,
        FiscalizationReport = 0x01,
        ShiftOpenReport = 0x02,
        Receipt = 0x04,
        ShiftCloseReport = 0x08,
        FiscalModeCloseReport = 0x10,
        BsoReport = 0x11,
        FnReplacementReport = 0x12,
        RegistrationParamsReport = 0x13,
        CorrectionReceipt = 0x14,
        CorrectionBso = 0x15,
        CurrentSettlementsReport = 0x17
    }
}
