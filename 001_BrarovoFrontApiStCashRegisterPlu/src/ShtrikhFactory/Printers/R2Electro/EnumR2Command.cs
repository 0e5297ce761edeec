namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.R2Electro
{
    /// <summary>
    /// R2 uses V2 close commands; FNCloseCorrectionV2 shares 0xFF 0x4A with CorrectionV2.
    /// </summary>
    enum EnumR2Command
    {
        [CommandCode(new byte[] { 0xFF, 0x45 })] FnCloseCheckExV2, // Закрыть чек расширенный V2
        [CommandCode(new byte[] { 0xFF, 0x4A })] FNCloseCorrectionV2, // Закрыть чек коррекции V2
    }
}
