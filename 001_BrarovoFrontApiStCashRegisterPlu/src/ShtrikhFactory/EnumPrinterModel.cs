namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory
{
    /// <summary>
    /// Device model numbers reported in the reply to GetDeviceType (FCh); ShtrihStrategy picks the
    /// driver by them.
    /// </summary>
    public enum EnumPrinterModel : byte
    {
        ShtrihFr02 = 0,
        ShtrihFr03PosPrinter = 4,
        ShtrihMPosPrinter = 6,
        ShtrihMPosPrinterVar1 = 7,
        ShtrihFr500 = 9,
        ShtrihFr30pos = 12,
        ShtrihFrKPosPrinter = 13,
        ShtrihFrKPos2Printer = 14,
        ShtrihMPos02 = 16,
        ShtrihMPos02Version12 = 19,
        ShtrikhFR5 = 20,
        ShtrihFrexVersion01 = 45,
        ShtrihFr02R = 150,
        ShtrihFr02IIR = 151,
        ShtrihFrR102G = 152
    }
}
