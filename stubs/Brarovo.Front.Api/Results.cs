// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Print;

namespace Brarovo.Front.Api.Data.Device.Results
{
    public class FiscalRegisterTaxItem
    {
        public FiscalRegisterTaxItem(string taxId, bool isTaxable, bool isCalculated, decimal taxPercent, string name)
        {
            TaxId = taxId;
            IsTaxable = isTaxable;
            IsCalculated = isCalculated;
            TaxPercent = taxPercent;
            Name = name;
        }

        public string TaxId { get; }
        public bool IsTaxable { get; }
        public bool IsCalculated { get; }
        public decimal TaxPercent { get; }
        public string Name { get; }
    }

    public class CashRegisterResult
    {
        public CashRegisterResult() { }

        public CashRegisterResult(decimal? totalCash, decimal? totalSales, int? drawerId, string sessionId, string documentNumber,
            int? terminalNumber, int? approvalCode, string timestamp, string truncatedCardNumber, string bankTerminalId,
            bool? goodsPresented = null)
        {
            TotalCash = totalCash;
            TotalSales = totalSales;
            DrawerId = drawerId;
            SessionId = sessionId;
            DocumentNumber = documentNumber;
            TerminalNumber = terminalNumber;
            ApprovalCode = approvalCode;
            Timestamp = timestamp;
            TruncatedCardNumber = truncatedCardNumber;
            BankTerminalId = bankTerminalId;
            GoodsPresented = goodsPresented;
        }

        public decimal? TotalCash { get; set; }
        public decimal? TotalSales { get; set; }
        public int? DrawerId { get; set; }
        public string SessionId { get; set; }
        public string DocumentNumber { get; set; }
        public int? TerminalNumber { get; set; }
        public int? ApprovalCode { get; set; }
        public string Timestamp { get; set; }
        public string TruncatedCardNumber { get; set; }
        public string BankTerminalId { get; set; }
        public bool? GoodsPresented { get; set; }
    }

    public class CashRegisterStatus
    {
        public int ErrorCode { get; set; }
        public string ExtendedStatus { get; set; }
        public string StatusBarInfo { get; set; }
        public bool HaveRegisterDateTime { get; set; }
        public bool? IsOfdConnected { get; set; }
        public bool? RestaurantMode { get; set; }
        public bool? OfflineMode { get; set; }
        public bool? FiscalStorage { get; set; }
        public int? OfdResponseCode { get; set; }
        public int? FnResponseCode { get; set; }
        public int? OfdBufferedDocuments { get; set; }
        public int? OfdDocumentNumber { get; set; }
        public int? OfdFirstUnsentDocumentNumber { get; set; }
        public string OfdUrl { get; set; }
        public string OfdOrgName { get; set; }
        public string OfdSalesAddress { get; set; }
        public string OfdKkmRegistrationNumber { get; set; }
        public string OfdTaxpayerIdNumber { get; set; }
        public DateTime? OfdChequeDateTime { get; set; }
        public decimal? OfdChequeSum { get; set; }
        public string SerialNumber { get; set; }
        public int? SessionNumber { get; set; }
        public decimal? SalesSumTotal { get; set; }
        public double? SalesSum { get; set; }
        public int? RefundsCount { get; set; }
        public decimal? RefundsSum { get; set; }
        public decimal? CashPaymentSum { get; set; }
        public int? SalesCount { get; set; }
        public int SessionStatus { get; set; }
        public DateTime? RegisterDateTime { get; set; }
    }

    public class CashRegisterDriverParameters
    {
        public bool CanPrintText { get; set; }
        public bool CanPrintBarcode { get; set; }
        public bool CanPrintLogo { get; set; }
        public bool CanPrintQRCode { get; set; }
        public bool CanUseFontSizes { get; set; }
        public int Font0Width { get; set; }
        public int Font1Width { get; set; }
        public int Font2Width { get; set; }
        public bool IsCancellationSupported { get; set; }
        public bool ZeroCashOnClose { get; set; }
        public bool SupportsPayInAfterSessionClose { get; set; }
        public bool IsBillTaskSupported { get; set; }
        public bool NeedToCheckBillNumber { get; set; }
        public bool IsRegisterStatusSupported { get; set; }
        public bool PrintNonFiscalPrepayCheque { get; set; }
        public bool IsCustomDuplicateCheckSupported { get; set; }
        public bool PrintDetailedChequeWithPrepay { get; set; }
        public bool IsBuyChequeSupported { get; set; }
    }

    public class DirectIoResult
    {
        public DirectIoResult() { }

        // The first argument's type is not visible from the plug-ins (they pass null); it is not kept.
        public DirectIoResult(Document document, Dictionary<string, string> resultData)
        {
            ResultData = resultData;
        }

        public Dictionary<string, string> ResultData { get; set; }
    }

    public class SupportedCommand
    {
        public SupportedCommand(string code, string description)
        {
            Code = code;
            Description = description;
        }

        public string Code { get; }
        public string Description { get; }
    }

    public class QueryInfoResult
    {
        // The meaning of the bool argument is not visible from the plug-ins (both pass false).
        public QueryInfoResult(List<SupportedCommand> commands, bool flag)
        {
            Commands = commands;
        }

        public List<SupportedCommand> Commands { get; }
    }

    public class CheckFfd12MarkingResult
    {
        public bool IsOnlineValidationError { get; set; }
        public string OnlineValidationErrorDescription { get; set; }
        public int? ItemProcessCode { get; set; }
        public int? MarkingCodeType { get; set; }
        public int? MarkingParseResult { get; set; }
        public int LocalValidateResult { get; set; }
        public int? OnlineValidateResult { get; set; }
        public int? ItemStatusCode { get; set; }
    }

    public class FiscalTagsResult
    {
    }
}
