/*
 * Barcode symbologies numbered 0 to 8 in order; Ean13 is an alias with the same value as EAN13.
 */
namespace Brarovo.Front.Api.BrariTec.SyveTia
{
    public enum EnumEanType
    {
        UPC_A,
        UPC_E,
        EAN13,
        EAN8,
        CODE39,
        ITF,
        CODABAR,
        CODE93,
        CODE128,
        Ean13 = EAN13
    }
}
