namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.PosCenter
{
    /// <summary>
    /// Close and correction commands specific to this model family, V3 and V4 variants.
    /// </summary>
    enum EnumPosCenterCommand
    {
        [CommandCode(new byte[] { 0xFF, 0x76 })] FNCloseCheckExV3, // Закрыть чек расширенный V3 
        [CommandCode(new byte[] { 0xFF, 0x7B })] FNCloseChequeExV4, // Закрыть чек расширенный V4
        [CommandCode(new byte[] { 0xFF, 0x77 })] FnFormCorrectionChequeV3, // Печать чека коррекции V3
        [CommandCode(new byte[] { 0xFF, 0x7C })] FnFormCorrectionChequeV4, // Печать чека коррекции V4
    }
}
