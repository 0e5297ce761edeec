// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Print;

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    // Values 0..5 line up with 003's own EnumTaxationSystem (General=0 ... Patent=5).
    public enum TaxationSystem
    {
        BasicTaxation = 0,
        SimplifiedIncome = 1,
        SimplifiedProfit = 2,
        SingleTaxOnImputedIncome = 3,
        SingleAgriculturalTax = 4,
        PatentTaxationSystem = 5
    }

    public enum ChequeTransferType
    {
        Prepayment100,
        Prepayment,
        Advance,
        FullPayment,
        PartialPaid,
        TransferOnCredit,
        CreditPayment
    }

    public enum CorrectionReason
    {
        Commited,
        Prescribed
    }

    public enum CorrectionDocumentType
    {
        Receipt,
        Spend,
        CashReceiptRegistry,
        CashSpendRegistry
    }

    public enum EInvoiceType
    {
        None,
        Invoice,
        Kinder
    }

    public class CustomerDetailsInfo
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Address { get; set; }
    }

    public class ChequeTask
    {
        public Guid Id { get; set; }
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public DateTime OpenTime { get; set; }
        public Guid CashierId { get; set; }
        public string CashierName { get; set; }
        public string CashierTaxpayerId { get; set; }
        public bool IsRefund { get; set; }
        public bool IsCancellation { get; set; }
        public bool IsPaymentTypeFastReplacement { get; set; }
        public bool IsOfdElectronicChequeOnly { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public List<ChequePayment> CashPayments { get; set; } = new List<ChequePayment>();
        public List<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();
        public decimal CashPayment { get; set; }
        public decimal PrepaymentSum { get; set; }
        public decimal CreditSum { get; set; }
        public decimal ConsiderationSum { get; set; }
        public decimal? RoundSum { get; set; }
        public decimal ResultSum { get; set; }
        public decimal? DiscountSum { get; set; }
        public decimal? IncreaseSum { get; set; }
        public Document TextBeforeCheque { get; set; }
        public Document TextAfterCheque { get; set; }
        public int TableNumber { get; set; }
        public string SettlementAddress { get; set; }
        public string SettlementPlace { get; set; }
        public string OfdEmail { get; set; }
        public string OfdPhoneNumber { get; set; }
        public TaxationSystem? TaxationSystem { get; set; }
        public EInvoiceType EInvoiceType { get; set; }
        public string EInvoiceNumber { get; set; }
        public CustomerDetailsInfo CustomerDetailsInfo { get; set; }
    }

    public class Ffd11CorrectionTask : ChequeTask
    {
        public CorrectionReason CorrectionReason { get; set; }
        public CorrectionDocumentType DocumentType { get; set; }
        public string DocumentDate { get; set; }
        public string DocumentNumber { get; set; }
        public string AdditionalChequeAttribute { get; set; }
    }

    public class Ffd10CorrectionTask
    {
    }

    [Serializable]
    public class ChequeSale
    {
        public Guid ProductId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string TaxId { get; set; }
        public string GtinCode { get; set; }
        public string CommodityMark { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Price { get; set; }
        public decimal? Sum { get; set; }
        public decimal? Discount { get; set; }
        public decimal? Increase { get; set; }
        public decimal? DiscountSum { get; set; }
        public decimal? IncreaseSum { get; set; }
        public decimal? Vat { get; set; }
        public bool IsTaxable { get; set; }
        public bool IsCalculated { get; set; }
        public ChequeTransferType TransferType { get; set; }
        public ChequeSaleFfd12 Ffd12 { get; set; }
    }

    [Serializable]
    public class ChequeSaleFfd12
    {
        public string MarkingCode { get; set; }
        public int? AmountNumerator { get; set; }
        public int? AmountDenominator { get; set; }
    }

    public class ChequePayment
    {
        public string Name { get; set; }
        public decimal Sum { get; set; }
        public string PaymentRegisterId { get; set; }
    }

    public class OpenSessionTask
    {
        public string CashierName { get; set; }
        public string CashierTaxpayerId { get; set; }
    }

    public class XReportTask
    {
        public string CashierName { get; set; }
        public string CashierTaxpayerId { get; set; }
    }

    public class ZReportTask
    {
        public string CashierName { get; set; }
        public string CashierTaxpayerId { get; set; }
    }

    public class PayInTask
    {
        public decimal Sum { get; set; }
    }

    public class PayOutTask
    {
        public decimal Sum { get; set; }
    }

    public class PrintTextTask
    {
        public Document Document { get; set; }
    }

    public class DirectIoTask
    {
        public string CommandCode { get; set; }
    }

    public class CheckFfd12MarkingTask
    {
        public ChequeSale ChequeSale { get; set; }
    }

    public class BillTask
    {
    }

    public class CustomerDisplayTextTask
    {
    }

    public class GetCashRegisterStatusTask
    {
    }

    public class GetFiscalTagsTask
    {
    }
}
