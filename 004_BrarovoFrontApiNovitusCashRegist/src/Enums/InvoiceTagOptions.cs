/*
 * Internal set of invoice printing options, numbered 1 to 19 with no gaps. They cover which
 * labels, blocks and party data are omitted or printed bold, and how amounts and payments appear.
 */
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums
{
    internal enum InvoiceTagOptions
    {
        OmitVerbalDescription = 1,
        OmitGrossAmountsBlock = 2,
        BoldLabelBuyer = 3,
        BoldLabelSeller = 4,
        BoldNIPBuyer = 5,
        BoldNIPSeller = 6,
        PrintDescriptionSymbolLabel = 7,
        PrintPositionNumber = 8,
        LabelToPay = 9,
        PrintPenniesInVerbalForm = 10,
        DontPrintSaleDateIfSameAsInvoiceDate = 11,
        DontPrintSellersData = 12,
        DontPrintDescriptionsToInvoiceItems = 13,
        EnabledPayments = 14,
        DontPrintReceiversData = 15,
        PrintInscriptionPaidByCash = 16,
        OmitLabelSeller = 17,
        OmitLabelOriginal = 18,
        PrintLabelVATInvoice = 19
    }

}
