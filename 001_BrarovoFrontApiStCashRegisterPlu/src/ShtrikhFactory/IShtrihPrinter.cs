/*
 * Command surface of a cash register driver. It covers table reads and writes, printing of text,
 * EAN-13 and QR codes, paper handling, and cash income, outcome and drawer operations. It also
 * covers receipts built from operations, marking codes and TLV data, correction receipts, session
 * and reports, and status queries. Status queries return the reply interfaces from
 * GlobalResponses, so callers read results through those views. The interface itself enforces no
 * call order.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory
{
    interface IShtrihPrinter
    {
        /// <summary>
        /// value is typed as object, so the caller's runtime type decides what is written into the
        /// cell addressed by table, rowNumber and field.
        /// </summary>
        void WriteTable(Byte table, UInt16 rowNumber, Byte field, object value);

        String ReadTableAsString(Byte table, UInt16 rowNumber, Byte field);

        int ReadTableAsInteger(Byte table, UInt16 rowNumber, Byte field);

        void PaperScroll(byte scrollLen, EnumPrinterFlags flags);

        void Print(byte fontSize, EnumPrinterFlags flags, string input);
        
        void PrintEan13(string input);

        void EndDocument();

        void CutPaper();

        void PrintQr(string input, byte size, byte correction, byte align, EnumPrinterFlags flags);

        void SetDate(DateTime dt);

        void CancelCheque();

        void SetTime(DateTime dt);

        void CashIncome(decimal taskSum);

        void CashOutcome(decimal taskSum);

        void OpenDrawer(int drawNo);

        decimal GetMoneyRegistrer(Byte registry);

        void AddMarkingCode(string markingCode, bool osuExist = false);

        void AddTlv(UInt16 tag, Object input, bool free = false);
        
        /// <summary>
        /// name is passed as raw bytes, so the caller chooses the text encoding. amount and price
        /// are decimals, while tax, section and the sign values are plain integers.
        /// </summary>
        void OperationV2(int checkType, decimal amount, decimal price, int tax, int paymentItemSign, byte [] name, int section, int paymentTypeSign);

        /// <summary>
        /// Returns the check status described by ICheckMarkingCodeStatus, including the result
        /// codes and any TLV data keyed by a 16-bit tag.
        /// </summary>
        ICheckMarkingCodeStatus CheckMarkingCode(string markingCode);

        void AcceptMarkingCode(bool accept);

        void OpenCheque(int checkType);

        void BeginCorrectionCheque();

        void Beep();

        void OpenSession();

        void PrintReportWithoutCleaning();

        void PrintReportWithCleaning();

        DeviceInfoResponse GetDeviceType();

        FontParametersResponse GetFontParameters(byte fontNumber = 1);

        IFnStatusResponse GetFnStatus();

        void CancelFnDocument();

        IShiftStatusResponse GetFnGetCurrentSessionParams();

        IShortEcrStatusResponse GetShortEcrStatus();	

        IFullEcrStatusResponse GetFullEcrStatus();

        void PrintCopy();

        void ContinuePrint();

        void EndNonFiscalDocument();
        
        /// <summary>
        /// Each tax rate has its own amount parameter. nds22 and nds22122 are optional and default
        /// to 0, so callers that omit them send zero for those rates.
        /// </summary>
        void CloseCorrection(
            byte correctionType,
            byte calculationSign,
            decimal totalSum,
            decimal cash,
            decimal card,
            decimal prepayment,
            decimal credit,
            decimal consideration,
            decimal nds20,
            decimal nds10,
            decimal nds0,
            decimal ndsWo,
            decimal nds20120,
            decimal nds10110,
            decimal nds5,
            decimal nds7,
            decimal nds5105,
            decimal nds7107,
            int taxType,
            decimal nds22 = 0,
            decimal nds22122 = 0);

        /// <summary>
        /// registerPayments maps a string key to a payment amount. prepayment, credit,
        /// consideration, roundSum and taxType are passed alongside it as separate values.
        /// </summary>
        void CloseCheque(Dictionary<string, decimal> registerPayments, decimal prepayment, decimal credit, decimal consideration, decimal roundSum, int taxType);
    }
}
