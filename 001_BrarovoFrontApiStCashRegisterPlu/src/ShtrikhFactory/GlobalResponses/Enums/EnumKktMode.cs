/*
 * Device operating mode as one byte, covering 0x00 through 0x0F. Reserved0 and Reserved15 fill the
 * two ends, so every value from 0 to 15 has a name; the values are plain codes, not flags.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumKktMode : byte
    {
        Reserved0 = 0x00,
        DataOutput = 0x01,
        OpenShiftNotExpired = 0x02,
        OpenShiftExpired = 0x03,
        ClosedShift = 0x04,
        BlockedWrongPassword = 0x05,
        WaitingDateConfirmation = 0x06,
        DecimalPointChange = 0x07,
        OpenDocument = 0x08,
        TechResetMode = 0x09,
        TestRun = 0x0A,
        FullFiscalReport = 0x0B,
        FiscalSlip = 0x0C,
        FiscalSlipPrinting = 0x0D,
        FiscalSlipFormed = 0x0E,
        Reserved15 = 0x0F
    }
}
