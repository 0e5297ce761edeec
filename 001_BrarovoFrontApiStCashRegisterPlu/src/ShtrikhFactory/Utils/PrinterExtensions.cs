using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Utils
{
    /// <summary>
    /// Extension forms of the ShtrihHelper conversions used by the R2 driver.
    /// </summary>
    internal static class PrinterExtensions
    {
        public static byte ToByte(this EnumPrinterFlags flags) => ShtrihHelper.ToByte(flags);

        public static byte[] TrimLeadingZeros(this byte[] bytes) => ShtrihHelper.TrimLeadingZeros(bytes);
    }
}
