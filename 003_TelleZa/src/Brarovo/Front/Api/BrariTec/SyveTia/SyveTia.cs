/*
 * Wraps a cash register's XML command protocol. Each public method builds a request element (GET,
 * SET, DO, ADD, MAKE, DEVICE, or a bare one such as PRINT or CUT), sets its attributes and
 * children, and passes it to Execute. Execute sends the request as one line through the worker
 * chosen in the constructor, parses the reply and throws SolrerexException unless the reply root
 * is OK. Typed results come from handing the reply to Deserialize. Progress and traffic, including
 * the worker's own messages, go out through Notify with a random per-instance id, and the class
 * keeps no state about the order of receipt steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using Brarovo.Front.Api.BrariTec.SyveTia.Dto;

namespace Brarovo.Front.Api.BrariTec.SyveTia
{
    /// <summary>
    /// Owns the single worker created in the constructor and releases it in Dispose.
    /// </summary>
    internal sealed class SyveTia : IDisposable
    {
        /// <summary>
        /// Used only to produce the instance id.
        /// </summary>
        private readonly Random _random = new Random();
        /// <summary>
        /// Assigned once in the constructor and never replaced, so every command of this instance
        /// goes over the same connection.
        /// </summary>
        private ISolrerexLowProtocol worker;
        /// <summary>
        /// Six hex digits put into every log line so that messages from several instances can be
        /// told apart.
        /// </summary>
        private string _id;

        /// <summary>
        /// Picks the transport from the connection type, passes the raw arguments to it and starts
        /// relaying its messages. An unrecognised type leaves worker null and throws.
        /// </summary>
        public SyveTia(string[] args, EnumConnectionType type)
        {
            _id = GetRandomHexNumber(6);
            Notify($"SyveTia.ctor ({_id}) :: started");
            // Lan and LanLocal both get the LAN protocol, so any difference between them lies in
            // args. RsUsb gets the serial protocol.
            switch (type)
            {
                case EnumConnectionType.Lan:
                    worker = new LanSolrerexLowProtocol();
                    break;
                case EnumConnectionType.LanLocal:
                    worker = new LanSolrerexLowProtocol();
                    break;
                case EnumConnectionType.RsUsb:
                    worker = new RsSolrerexLowProtocol();
                    break;
            }

            if (worker == null)
            {
                throw new Exception("Протокол не выбран");
            }

            // The subscription comes after SetCommunication, so messages the worker raises while
            // it sets up are not relayed.
            worker?.SetCommunication(args);
            worker.TransmissionEvent += WorkerOnTransmissionEvent;
            Notify($"SyveTia.ctor ({_id}) :: finished");
        }

        public delegate void TransmissionDelegate(string message);

        /// <summary>
        /// Receives every Notify message. With no subscriber the messages are simply dropped.
        /// </summary>
        public event TransmissionDelegate TransmissionEvent;

        /// <summary>
        /// Relays worker messages with a "(LOW)" prefix so that transport-level lines can be told
        /// apart from the command-level lines.
        /// </summary>
        private void WorkerOnTransmissionEvent(string message)
        {
            Notify($"(LOW) : {message}");
        }

        /// <summary>
        /// Failures are logged and not rethrown, so callers cannot tell from this call whether the
        /// port closed.
        /// </summary>
        public void ClosePort()
        {
            Notify($"SyveTia.ClosePort ({_id}) :: started");
            try
            {
                worker?.ClosePort();
                Notify($"SyveTia.ClosePort ({_id}) :: finished");
            }
            catch (Exception e)
            {
                Notify($"SyveTia.ClosePort ({_id}) :: Error : {e.Message}");
            }
        }

        /// <summary>
        /// A "?" value asks the device to report the current setting for that attribute.
        /// </summary>
        public GetPrinterStatus GetPrinter()
        {
            var result = Execute(createGet("PRINTER", "?"));
            return result.Deserialize<GetPrinterStatus>(this);
        }

        /// <summary>
        /// Printer and baudrate are copied from a previously read status, while paper and font are
        /// taken from the arguments. Reading with GetPrinter first keeps those two settings
        /// unchanged.
        /// </summary>
        public void SetPrinter(GetPrinterStatus printerStatus, int paper, int fontType)
        {
            var result = SetElement;
            result.SetAttributeValue("PRINTER", printerStatus.Printer);
            result.SetAttributeValue("BAUDRATE", printerStatus.Baudrate);
            result.SetAttributeValue("PAPER", paper);
            result.SetAttributeValue("FONT", fontType);
            Execute(result);
        }

        public CurrentDocumentStatus GetCurrentDocumentStatus()
        {
            var result = Execute(createGet("DOC", "0"));
            return result.Deserialize<CurrentDocumentStatus>(this);
        }

        /// <summary>
        /// The INFO attribute selects the report. This class uses 0, FN, KEY, NOT, MRK, OFD, 1, 2
        /// and 3, each decoded into its own result type.
        /// </summary>
        public ShiftState GetShiftState()
        {
            var result = Execute(createGet("INFO", "0"));
            return result.Deserialize<ShiftState>(this);
        }

        public DeviceInformation GetDeviceExt()
        {
            var result = Execute(createGet("VER", "?"));
            return result.Deserialize<DeviceInformation>(this);
        }

        public RegistrationData GetRegData()
        {
            var result = Execute(createGet("REG", "?"));
            return result.Deserialize<RegistrationData>(this);
        }

        /// <summary>
        /// Asks for date and time in one request. The result is null if Deserialize yields null.
        /// </summary>
        public DateTime? GetDateTime()
        {
            var result = GetElement;
            result.SetAttributeValue("DATE", "?");
            result.SetAttributeValue("TIME", "?");
            return Execute(result).Deserialize<DateTimeInfo>(this)?.ToDateTime();
        }

        /// <summary>
        /// Returns null when the reply has no DEV attribute.
        /// </summary>
        public string GetDevice()
        {
            var result = Execute(createGet("DEV", "?"));
            return result?.Attribute("DEV")?.Value;
        }

        public FnState GetFnState()
        {
            var result = Execute(createGet("INFO", "FN"));
            return result.Deserialize<FnState>(this);
        }

        /// <summary>
        /// A missing POWER attribute is treated as "0", so only an exact "1" gives true.
        /// </summary>
        public bool GetPowerState()
        {
            var result = Execute(createGet("POWER", "?"));
            var power = result?.Attribute("POWER")?.Value ?? "0";
            return power.Equals("1");
        }

        public void SetPorwerState()
        {
            var result = SetElement;
            result.SetAttributeValue("POWER", "1");
            Execute(result);
        }

        public OkpKeyStatus GetOkpKeyStatus()
        {
            var result = GetElement;
            result.SetAttributeValue("INFO", "KEY");
            return Execute(result).Deserialize<OkpKeyStatus>(this);
        }

        #region OISM (корректировки чеков ЧЗ)

        public OismTransferStatus GetOismTransferStatus()
        {
            var result = createGet("INFO", "NOT");
            return Execute(result).Deserialize<OismTransferStatus>(this);
        }

        public void OismCancel()
        {
            var result = DoElement;
            result.SetAttributeValue("OISM", "CANCEL");
            Execute(result);
        }

        /// <summary>
        /// Starts an OISM session and returns the reply's LENGTH attribute converted to a number.
        /// </summary>
        public int OismBegin()
        {
            var result = DoElement;
            result.SetAttributeValue("OISM", "BEGIN");
            return Convert.ToInt16(Execute(result)?.Attribute("LENGTH")?.Value ?? string.Empty);
        }

        /// <summary>
        /// Reads one piece of the OISM data at the given offset. Lengths above 1000 are rejected
        /// before anything is sent, and the offset is passed through unchecked.
        /// </summary>
        public OfdBlockMessage OismRead(int offset, int length)
        {
            if (length > 1000)
            {
                throw new Exception("OISM READ length can't be more than 1000.");
            }

            var result = DoElement;
            result.SetAttributeValue("OISM", "READ");
            result.SetAttributeValue("OFFSET", offset);
            result.SetAttributeValue("LENGTH", length);
            return Execute(result).Deserialize<OfdBlockMessage>(this);
        }

        public void OismEnd()
        {
            var result = DoElement;
            result.SetAttributeValue("OISM", "END");
            Execute(result);
        }

        /// <summary>
        /// LENGTH is the size the caller supplies. It is not computed from data, which is sent as
        /// the element's text.
        /// </summary>
        public void OismLoad(int size, string data)
        {
            var result = DoElement;
            result.SetAttributeValue("OISM", "LOAD");
            result.SetAttributeValue("LENGTH", size);
            result.Value = data;
            Execute(result);
        }

        #endregion

        #region Маркировка товара

        /// <summary>
        /// Sends only the code, with no ITEM, ST or quantity attributes, unlike the TEST and GET
        /// requests.
        /// </summary>
        public ReqMarkingCode GetTryMarkingCode(string code)
        {
            var result = DoElement;
            result.SetAttributeValue("MARK", "TRY");
            // The code travels as uppercase hex of its UTF-8 bytes with the dashes removed. For
            // example, "AB" becomes bytes 41 42 and then "4142".
            result.Add(new XElement("KM", BitConverter.ToString(Encoding.UTF8.GetBytes(code)).Replace("-", string.Empty)));
            return Execute(result).Deserialize<ReqMarkingCode>(this);
        }

        /// <summary>
        /// Builds the same request as GetMarkingCode apart from MARK=TEST.
        /// </summary>
        public ReqMarkingCode GetTestMarkingCode(string code, decimal amount, EnumWaitingMarkingState state, string unit, int? qtyPart, int? qtyOf)
        {
            var result = DoElement;
            result.SetAttributeValue("MARK", "TEST");
            // If either fraction part is given, ITEM is forced to 1. Otherwise piece-goods states
            // get the amount truncated to an integer (2.7 becomes 2), and the other states get the
            // decimal amount unchanged.
            if (qtyPart != null || qtyOf != null)
            {
                // Если у продукта на кассе указана дробная часть, то щначение количества ITEM нужно указывать равным 1.
                result.SetAttributeValue("ITEM", 1);
            }
            else
            {
                if (state == EnumWaitingMarkingState.PiecesGoodSold || state == EnumWaitingMarkingState.PiecesGoodReturned)
                {
                    result.SetAttributeValue("ITEM", (int) amount);
                }
                else
                {
                    result.SetAttributeValue("ITEM", amount);
                }
            }

            // ST carries the numeric value of the enum member.
            result.SetAttributeValue("ST", (int) state);
            AddQty(result, unit, qtyPart, qtyOf);
            result.Add(new XElement("KM", BitConverter.ToString(Encoding.UTF8.GetBytes(code)).Replace("-", string.Empty)));
            return Execute(result).Deserialize<ReqMarkingCode>(this);
        }

        public ReqMarkingCode GetMarkingCode(string code, decimal amount, EnumWaitingMarkingState state, string unit, int? qtyPart, int? qtyOf)
        {
            var result = DoElement;
            result.SetAttributeValue("MARK", "GET");
            if (qtyPart != null || qtyOf != null)
            {
                // Если у продукта на кассе указана дробная часть, то щначение количества ITEM нужно указывать равным 1.
                result.SetAttributeValue("ITEM", 1);
            }
            else
            {
                if (state == EnumWaitingMarkingState.PiecesGoodSold || state == EnumWaitingMarkingState.PiecesGoodReturned)
                {
                    result.SetAttributeValue("ITEM", (int) amount);
                }
                else
                {
                    result.SetAttributeValue("ITEM", amount);
                }
            }

            result.SetAttributeValue("ST", (int) state);
            AddQty(result, unit, qtyPart, qtyOf);
            result.Add(new XElement("KM", BitConverter.ToString(Encoding.UTF8.GetBytes(code)).Replace("-", string.Empty)));
            return Execute(result).Deserialize<ReqMarkingCode>(this);
        }

        /// <summary>
        /// Adds UNIT only when it is non-empty, and adds a QTY child only when both part and of are
        /// given. If just one of them is set, ITEM is still forced to 1 by the caller, but no QTY
        /// is sent.
        /// </summary>
        private void AddQty(XElement tmc, string unit, int? qtyPart, int? qtyOf)
        {
            if (!string.IsNullOrEmpty(unit))
            {
                tmc.SetAttributeValue("UNIT", unit);
            }

            if (qtyPart != null && qtyOf != null)
            {
                var qty = new XElement("QTY");
                qty.SetAttributeValue("PART", qtyPart);
                qty.SetAttributeValue("OF", qtyOf);
                tmc.Add(qty);
            }
        }

        /// <summary>
        /// Same ITEM, ST and quantity rules as TEST and GET, but no KM child is added.
        /// </summary>
        public ReqMarkingCode GetReqMarkingCode(decimal amount, EnumWaitingMarkingState state, string unit, int? qtyPart, int? qtyOf)
        {
            var result = DoElement;
            result.SetAttributeValue("MARK", "REQ");
            if (qtyPart != null || qtyOf != null)
            {
                // Если у продукта на кассе указана дробная часть, то щначение количества ITEM нужно указывать равным 1.
                result.SetAttributeValue("ITEM", 1);
            }
            else
            {
                if (state == EnumWaitingMarkingState.PiecesGoodSold || state == EnumWaitingMarkingState.PiecesGoodReturned)
                {
                    result.SetAttributeValue("ITEM", (int) amount);
                }
                else
                {
                    result.SetAttributeValue("ITEM", amount);
                }
            }

            result.SetAttributeValue("ST", (int) state);
            AddQty(result, unit, qtyPart, qtyOf);
            return Execute(result).Deserialize<ReqMarkingCode>(this);
        }

        /// <summary>
        /// The load data is sent as the element's text, unchanged.
        /// </summary>
        public ReqMarkingCode GetLoadMarkingCode(string loadData)
        {
            var result = DoElement;
            result.SetAttributeValue("MARK", "LOAD");
            result.Value = loadData;
            return Execute(result).Deserialize<ReqMarkingCode>(this);
        }

        public ReqMarkingCode GetSaveMarkingCode()
        {
            var result = DoElement;
            result.SetAttributeValue("MARK", "SAVE");
            return Execute(result).Deserialize<ReqMarkingCode>(this);
        }

        public void ResetMarkingCode()
        {
            var result = DoElement;
            result.SetAttributeValue("MARK", "RESET");
            Execute(result);
        }

        /// <summary>
        /// Sends only the state and the hex-encoded code, with no ITEM or quantity.
        /// </summary>
        public void SetMarkingCode(string code, EnumWaitingMarkingState state)
        {
            var result = DoElement;
            result.SetAttributeValue("MARK", "SET");
            result.SetAttributeValue("ST", (int) state);
            result.Add(new XElement("KM", BitConverter.ToString(Encoding.UTF8.GetBytes(code)).Replace("-", string.Empty)));
            Execute(result);
        }

        #endregion

        #region OFD Subscribe Root

        public OfdSettings GetOfdSettings()
        {
            var result = GetElement;
            result.SetAttributeValue("OFD", "?");
            return Execute(result).Deserialize<OfdSettings>(this);
        }

        public OismSettings GetOismSettings()
        {
            var result = GetElement;
            result.SetAttributeValue("OISM", "?");
            return Execute(result).Deserialize<OismSettings>(this);
        }

        public OkpSettings GetOkpSettings()
        {
            var result = GetElement;
            result.SetAttributeValue("OKP", "?");
            return Execute(result).Deserialize<OkpSettings>(this);
        }

        #region OKP

        /// <summary>
        /// Takes no offset or length, unlike OfdRead and OismRead.
        /// </summary>
        public OfdBlockMessage OkpRead()
        {
            var result = DoElement;
            result.SetAttributeValue("OKP", "READ");
            return Execute(result).Deserialize<OfdBlockMessage>(this);
        }

        /// <summary>
        /// As with OismLoad, LENGTH is the caller's size and data goes in as text.
        /// </summary>
        public void OkpLoad(int size, string data)
        {
            var result = DoElement;
            result.SetAttributeValue("OKP", "LOAD");
            result.SetAttributeValue("LENGTH", size);
            result.Value = data;
            Execute(result);
        }

        #endregion

        #region OFD

        /// <summary>
        /// Returns the reply's LENGTH attribute converted to a number. OfdRead then takes the data
        /// in pieces of at most 1000.
        /// </summary>
        public int OfdBegin()
        {
            var result = DoElement;
            result.SetAttributeValue("OFD", "BEGIN");
            return Convert.ToInt16(Execute(result)?.Attribute("LENGTH")?.Value ?? string.Empty);
        }

        /// <summary>
        /// Rejects lengths above 1000 before sending. The offset is not checked.
        /// </summary>
        public OfdBlockMessage OfdRead(int offset, int length)
        {
            if (length > 1000)
            {
                throw new Exception("OFD READ length can't be more than 1000.");
            }

            var result = DoElement;
            result.SetAttributeValue("OFD", "READ");
            result.SetAttributeValue("OFFSET", offset);
            result.SetAttributeValue("LENGTH", length);
            return Execute(result).Deserialize<OfdBlockMessage>(this);
        }

        public void OfdEnd()
        {
            var result = DoElement;
            result.SetAttributeValue("OFD", "END");
            Execute(result);
        }

        public void OfdCancel()
        {
            var result = DoElement;
            result.SetAttributeValue("OFD", "CANCEL");
            Execute(result);
        }

        public void OfdLoad(int size, string data)
        {
            var result = DoElement;
            result.SetAttributeValue("OFD", "LOAD");
            result.SetAttributeValue("LENGTH", size);
            result.Value = data;
            Execute(result);
        }

        public MarkingCodeState GetMarkingCodeState()
        {
            var result = createGet("INFO", "MRK");
            return Execute(result).Deserialize<MarkingCodeState>(this);
        }

        public OfdTransferStatus GetOfdTransferStatus()
        {
            var result = createGet("INFO", "OFD");
            return Execute(result).Deserialize<OfdTransferStatus>(this);
        }

        #endregion

        #endregion

        public ShiftTotals GetShiftTotalsByCheque()
        {
            var result = createGet("INFO", "1");
            return Execute(result).Deserialize<ShiftTotals>(this);
        }

        public ShiftTotals GetShiftTotalsByCorrection()
        {
            var result = createGet("INFO", "2");
            return Execute(result).Deserialize<ShiftTotals>(this);
        }

        public AllShiftsTotals GetShiftAllTotalsByCheque()
        {
            var result = createGet("INFO", "3");
            return Execute(result).Deserialize<AllShiftsTotals>(this);
        }

        /// <summary>
        /// The DEVICE commands differ only by JOB number: 4 here, 3 in GetPrinterStatus and 5 in
        /// CashBoxStatus.
        /// </summary>
        public void OpenCashBox()
        {
            var result = DeviceElement;
            result.SetAttributeValue("JOB", "4");
            Execute(result);
        }

        /// <summary>
        /// Returns true on an OK reply. A non-OK reply surfaces as SolrerexException, so false is
        /// never returned.
        /// </summary>
        public bool GetPrinterStatus()
        {
            var result = DeviceElement;
            result.SetAttributeValue("JOB", "3");
            var res = Execute(result);
            if (res.Name.ToString().ToUpper().Equals("OK"))
            {
                return true;
            }

            throw new SolrerexException(res);
        }

        /// <summary>
        /// A missing DRAWER attribute is treated as "0", so only "1" gives true.
        /// </summary>
        public bool CashBoxStatus()
        {
            var result = DeviceElement;
            result.SetAttributeValue("JOB", "5");

            var state = Execute(result)?.Attribute("DRAWER")?.Value ?? "0";
            return state.Equals("1");
        }

        /// <summary>
        /// Either tuple member is null when the reply lacks that attribute.
        /// </summary>
        public (string CashierName, string CashierInn) GetCahier()
        {
            var result = Execute(createGet("CASHIER", "?"));
            return (result?.Attribute("CASHIER")?.Value, result?.Attribute("INN")?.Value);
        }

        /// <summary>
        /// Date and time are formatted with custom patterns, with the time on a 24-hour clock.
        /// </summary>
        public void SetDateTime(DateTime dt)
        {
            var result = SetElement;
            result.SetAttributeValue("DATE", dt.ToString("yyyy-MM-dd"));
            result.SetAttributeValue("TIME", dt.ToString("HH:mm:ss"));
            Execute(result);
        }

        /// <summary>
        /// INN is added only when non-empty, so the default sends the name alone.
        /// </summary>
        public void SetCashier(string name, string inn = "")
        {
            var result = SetElement;
            result.SetAttributeValue("CASHIER", name);
            if (!string.IsNullOrEmpty(inn))
            {
                result.SetAttributeValue("INN", inn);
            }

            Execute(result);
        }

        public void GetXReport()
        {
            var result = MakeElement;
            result.SetAttributeValue("REPORT", "X");
            Execute(result);
        }

        /// <summary>
        /// Printing errors are turned into a user message shown for 30 seconds instead of being
        /// thrown, so the operation that preceded printing still counts as done.
        /// </summary>
        public void Print()
        {
            try
            {
                var result = new XElement("PRINT");
                Execute(result);
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage($"Операция выполнена успешно, но не удалось выполнить печать. Причина '{e.Message}'",
                    "ККТ SOLREREX",
                    TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>
        /// Returns the reply element serialised as XML text, not a parsed result. CloseShift does
        /// the same.
        /// </summary>
        public string OpenShift()
        {
            var result = DoElement;
            result.SetAttributeValue("SHIFT", "OPEN");

            result = Execute(result);
            return result.ToString();
        }

        public string CloseShift()
        {
            var result = DoElement;
            result.SetAttributeValue("SHIFT", "CLOSE");

            result = Execute(result);
            return result.ToString();
        }

        /// <summary>
        /// TYPE and TAX are sent as enum integers. TIMEZONE, T1009 and T1187 appear only when their
        /// strings are non-empty, while T1173 and T1174 are always sent.
        /// </summary>
        public void OpenFiscalCorrection(EnumCorrectionCalculationSign correctionCalc, EnumTaxationSystem taxSystem, EnumCorrectionType correctionType, string settlementAddress,
            string settlementPlace, string correctionDate, string correctionNumber, string timeZone)
        {
            var result = DoElement;
            result.SetAttributeValue("CHECK", "CORR");
            result.SetAttributeValue("TYPE", (int) correctionCalc);
            result.SetAttributeValue("TAX", (int) taxSystem);
            if (!string.IsNullOrEmpty(timeZone))
            {
                result.SetAttributeValue("TIMEZONE", timeZone);
            }

            result.Add(new XElement("T1173", (int) correctionType));
            if (!string.IsNullOrEmpty(settlementAddress))
            {
                result.Add(new XElement("T1009", settlementAddress));
            }

            if (!string.IsNullOrEmpty(settlementPlace))
            {
                result.Add(new XElement("T1187", settlementPlace));
            }

            // T1174 always wraps T1178 with the correction date. T1179 with the number is added
            // only for the Prescribed correction type, so the number is ignored otherwise.
            var xTag1174 = new List<XElement> { new XElement("T1178", correctionDate) };
            if (correctionType == EnumCorrectionType.Prescribed)
            {
                xTag1174.Add(new XElement("T1179", correctionNumber));
            }
            result.Add(new XElement("T1174", xTag1174));

            Execute(result);
        }

        public void NonFiscalChequeOpen()
        {
            var result = DoElement;
            result.SetAttributeValue("CHECK", "TXT");
            Execute(result);
        }

        /// <summary>
        /// The byte type limits the count to 0–255 before it reaches the device.
        /// </summary>
        public void AddBlank(byte count)
        {
            var result = AddElement;
            result.SetAttributeValue("BLANK", count);
            Execute(result);
        }

        /// <summary>
        /// The amount goes out exactly as the caller formats it. Nothing here scales it by 100 as
        /// AddPayments does.
        /// </summary>
        public void AddCash(string amount)
        {
            var result = AddElement;
            result.SetAttributeValue("CASH", amount);
            Execute(result);
        }

        public void AddLine(EnumLineThin line = EnumLineThin.Thin)
        {
            var result = AddElement;
            result.SetAttributeValue("LINE", (int) line);
            Execute(result);
        }

        /// <summary>
        /// An empty or null text is replaced by a single space, so the TEXT child always has
        /// content. The default format is the same "000000" that CloseFiscalCheque uses for
        /// trailing lines.
        /// </summary>
        public void AddForm(string text, string format = "000000")
        {
            var result = AddElement;
            if (string.IsNullOrEmpty(text))
            {
                text = " ";
            }

            result.SetAttributeValue("FORM", format);
            result.Add(new XElement("TEXT", text));
            Execute(result);
        }

        /// <summary>
        /// DATA is sent as an empty attribute, and the value travels in the T1192 child.
        /// </summary>
        public void AddData(string additionalChequeAttribute)
        {
            var result = AddElement;
            result.SetAttributeValue("DATA", string.Empty);
            var xTag1192 = new XElement("T1192");
            xTag1192.Value = additionalChequeAttribute;
            result.Add(xTag1192);
            Execute(result);
        }

        public void AddBarcode(string value, EnumEanType ean, int x, int y)
        {
            var result = AddElement;
            result.SetAttributeValue("BAR", (int) ean);
            result.SetAttributeValue("X", x);
            result.SetAttributeValue("Y", y);
            result.Add(new XElement("VAL", value));
            Execute(result);
        }

        /// <summary>
        /// BAR is fixed at 9 here, while AddBarcode takes it from the enum. TEXT is added only when
        /// non-empty.
        /// </summary>
        public void AddQr(string value, string text, int x = 2, int y = 3, int align = 1)
        {
            var result = AddElement;
            result.SetAttributeValue("BAR", 9);
            result.SetAttributeValue("X", x);
            result.SetAttributeValue("Y", y);
            result.SetAttributeValue("ALIGN", align);
            result.Add(new XElement("VAL", value));
            if (!string.IsNullOrEmpty(text))
            {
                result.Add(new XElement("TEXT", text));
            }

            Execute(result);
        }

        public void AddPic(int pic, int pos)
        {
            var result = AddElement;
            result.SetAttributeValue("PIC", pic);
            // Picture numbers 0–22 and positions 0–2, both inclusive, are accepted. Anything else
            // throws before Execute, so nothing reaches the device.
            if (pic < 0 || pic > 22)
            {
                throw new SolrerexException("Значение номера картинки за пределами разрешенных (0-22)");
            }

            if (pos < 0 || pos > 2)
            {
                throw new SolrerexException("Значение номера картинки за пределами разрешенных (0-2)");
            }

            result.SetAttributeValue("POS", pos);
            Execute(result);
        }

        public void Cut()
        {
            var result = new XElement("CUT");
            Execute(result);
        }

        public void PageCut()
        {
            var result = new XElement("PAGECUT");
            Execute(result);
        }

        public void BeginFiscalCheque()
        {
            var result = DoElement;
            result.SetAttributeValue("CHECK", "BEGIN");
            Execute(result);
        }

        /// <summary>
        /// TIMEZONE and each T-tag are added only when their string is non-empty. Both contact
        /// values use the element name T1008.
        /// </summary>
        public void OpenFiscalCheque(EnumTaxationSystem taxSystem, EnumFiscalCalculationSign typeI, string address, string place, string ofdEmail, string ofdPhone,
            string timeZone)
        {
            var result = DoElement;
            result.SetAttributeValue("CHECK", "OPEN");
            result.SetAttributeValue("TYPE", (int) typeI);
            // The "D" format writes the enum's underlying integer, the same value an int cast
            // would give.
            result.SetAttributeValue("TAX", $"{taxSystem:D}");
            if (!string.IsNullOrEmpty(timeZone))
            {
                result.SetAttributeValue("TIMEZONE", timeZone);
            }

            if (!string.IsNullOrEmpty(address))
            {
                result.Add(new XElement("T1009", address));
            }

            if (!string.IsNullOrEmpty(place))
            {
                result.Add(new XElement("T1187", place));
            }

            if (!string.IsNullOrEmpty(ofdEmail))
            {
                result.Add(new XElement("T1008", ofdEmail));
            }

            if (!string.IsNullOrEmpty(ofdPhone))
            {
                result.Add(new XElement("T1008", ofdPhone));
            }

            Execute(result);
        }

        /// <summary>
        /// Builds a bare ADD element (not DoElement) carrying quantity, tax, unit, price, total,
        /// calculation mode, subject type and name. Tags are used only for the T1260 group, and the
        /// reply is decoded into AddItemStatus.
        /// </summary>
        public AddItemStatus AddFiscalItem(decimal amount, string tax, string unit, decimal price, decimal total, string name, Dictionary<string, string> tags,
            EnumCalculationMetod mode = EnumCalculationMetod.FullPayment, string subjectOfCalculation = "1")
        {
            var result = new XElement("ADD");
            // The interpolated decimal follows the current culture, so a comma separator is turned
            // into a dot. For example, 1,5 becomes "1.5".
            var amountStr = $"{amount}".Replace(",", ".");
            result.SetAttributeValue("ITEM", amountStr);
            result.SetAttributeValue("TAX", tax);
            result.SetAttributeValue("UNIT", unit);
            // Prices are sent in hundredths and truncated, not rounded. For example, 12.345
            // becomes 1234.5 and then 1234.
            result.SetAttributeValue("PRICE", $"{(int) (price * 100)}");
            result.SetAttributeValue("TOTAL", $"{(int) (total * 100)}");
            result.SetAttributeValue("MODE", (int) mode);
            result.SetAttributeValue("TYPE", subjectOfCalculation);

            result.Add(new XElement("NAME", name));

            if (tags != null)
            {
                PluginContext.Log.Info($"AddFiscalItem :: Tags received: {tags?.Count ?? 0} items");
                // Only keys beginning with "126" are used. Each becomes a child of T1260 named T
                // plus the key, so key "1262" becomes element T1262, and other keys are dropped.
                // If no key matches, no T1260 is added.
                if (tags.Keys.Any(x => x.StartsWith("126")))
                {
                    // Marking info available, than we have to compose 
                    var xTag1260 = new XElement("T1260");
                    foreach (var kvp in tags.Where(x => x.Key.StartsWith("126")))
                    {
                        xTag1260.Add(new XElement($"T{kvp.Key}", kvp.Value));
                    }

                    result.Add(xTag1260);
                }
            }

            return Execute(result).Deserialize<AddItemStatus>(this);
        }

        /// <summary>
        /// Sends CHECK END and keeps its reply, then sends each extra text line, then sends CHECK
        /// CLOSE. Only after that is the END reply decoded. Any failure throws from Execute, so
        /// later steps, including CLOSE, are not sent.
        /// </summary>
        public OkCheckEnd CloseFiscalCheque(List<string> textAfter = null)
        {
            var result = DoElement;
            result.SetAttributeValue("CHECK", "END");

            var ok = Execute(result);

            if (textAfter != null)
            {
                foreach (var text in textAfter)
                {
                    // Each line is its own ADD command with format "000000", sent after END so
                    // that it prints after the fiscal part.
                    var action = new XElement("ADD");
                    action.SetAttributeValue("FORM", "000000");
                    action.Add(new XElement("TEXT", text));
                    Execute(action);
                }
            }

            var def = DoElement;
            def.SetAttributeValue("CHECK", "CLOSE");
            Execute(def);

            return ok.Deserialize<OkCheckEnd>(this);
        }

        /// <summary>
        /// Sends CLOSE alone, without the END step and trailing text of CloseFiscalCheque.
        /// </summary>
        public void ChequeClose()
        {
            var result = DoElement;
            result.SetAttributeValue("CHECK", "CLOSE");

            Execute(result);
        }

        /// <summary>
        /// Cash is always sent as PA. The other payment kinds and ROUND are added only when given.
        /// Every value is multiplied by 100 and truncated, so 0.999 becomes 99.
        /// </summary>
        public void AddPayments(decimal cash, decimal? card = null, decimal? avans = null, decimal? credit = null,
            decimal? preds = null, decimal? round = null)
        {
            var result = DoElement;
            result.SetAttributeValue("CHECK", "PAY");
            result.SetAttributeValue("PA", $"{(int) (cash * 100)}");

            if (card.HasValue)
            {
                result.SetAttributeValue("PB", $"{(int) (card.Value * 100)}");
            }

            if (avans.HasValue)
            {
                result.SetAttributeValue("PC", $"{(int) (avans.Value * 100)}");
            }

            if (credit.HasValue)
            {
                result.SetAttributeValue("PD", $"{(int) (credit.Value * 100)}");
            }

            if (preds.HasValue)
            {
                result.SetAttributeValue("PE", $"{(int) (preds.Value * 100)}");
            }

            if (round.HasValue)
            {
                result.SetAttributeValue("ROUND", $"{(int) (round.Value * 100)}");
            }

            Execute(result);
        }

        public void CancelCheque()
        {
            var result = DoElement;
            result.SetAttributeValue("CHECK", "CANCEL");
            Execute(result);
        }

        /// <summary>
        /// Every command passes through here. The request goes out as one unformatted line, and
        /// both directions are logged under the calling public method's name. A reply whose root is
        /// not OK becomes a SolrerexException carrying that reply. A reply that is not well-formed XML
        /// throws from XElement.Parse instead.
        /// </summary>
        private XElement Execute(XElement action, [CallerMemberName] string func = "")
        {
            Notify($"SyveTia.{func} ({_id}) :: started");
            var request = action.ToString(SaveOptions.DisableFormatting);
            Notify($"SyveTia.{func} ({_id}) >> {request}");
            // The worker's reply text goes straight to ParseResponse.
            var respond = worker?.Execute(request);
            Notify($"SyveTia.{func} ({_id}) << {respond}");
            if (!ParseResponse(respond, out var xResult))
            {
                throw new SolrerexException(xResult);
            }

            Notify($"SyveTia.{func} ({_id}) :: finished");
            return xResult;
        }

        /// <summary>
        /// The root-name comparison ignores case, so a root named "ok" also counts as success.
        /// </summary>
        private bool ParseResponse(string result, out XElement xResult)
        {
            xResult = XElement.Parse(result);
            return xResult.Name.ToString().ToUpper().Equals("OK");
        }

        /// <summary>
        /// Each access creates a new element, so no request ever carries attributes left over from
        /// an earlier one.
        /// </summary>
        private XElement AddElement => new XElement("ADD");
        private XElement DoElement => new XElement("DO");
        private XElement SetElement => new XElement("SET");
        private XElement GetElement => new XElement("GET");
        private XElement MakeElement => new XElement("MAKE");
        private XElement DeviceElement => new XElement("DEVICE");

        /// <summary>
        /// Shortcut for a GET with a single attribute, for example ("INFO", "0"), which becomes a
        /// GET element whose INFO attribute is "0".
        /// </summary>
        private XElement createGet(string attr, string val)
        {
            var result = GetElement;
            result.SetAttributeValue(attr, val);
            return result;
        }

        /// <summary>
        /// Public, so outside code can add its own lines to the same stream as the command traffic.
        /// </summary>
        public void Notify(string message)
        {
            TransmissionEvent?.Invoke(message);
        }

        /// <summary>
        /// Makes digits/2 random bytes, writes each as two hex digits, and appends one more random
        /// hex digit when digits is odd. For 6 that gives 3 bytes and 6 characters, and for 5 it
        /// gives 4 characters plus 1.
        /// </summary>
        private string GetRandomHexNumber(int digits)
        {
            var buffer = new byte[digits / 2];
            _random.NextBytes(buffer);
            var result = string.Concat(buffer.Select(x => x.ToString("X2")).ToArray());
            if (digits % 2 == 0)
            {
                return result;
            }

            return result + _random.Next(16).ToString("X");
        }

        /// <summary>
        /// Address, port, both timers and the client type are written in one SET. TimerFN and
        /// TimerOFD keep their mixed-case attribute names.
        /// </summary>
        public void SetOfdSettings(string address, int port, int timerFn, int timerOfd, EnumClientType external)
        {
            var result = SetElement;
            result.SetAttributeValue("OFD", address);
            result.SetAttributeValue("PORT", port);
            result.SetAttributeValue("TimerFN", timerFn);
            result.SetAttributeValue("TimerOFD", timerOfd);
            result.SetAttributeValue("CLIENT", (int) external);
            Execute(result);
        }

        /// <summary>
        /// Disposes the worker inside a try, so errors are only logged, and the same messages are
        /// raised through TransmissionEvent as elsewhere.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Notify($"SyveTia.Dispose ({_id}) :: started");
                worker?.Dispose();
                Notify($"SyveTia.Dispose ({_id}) :: finished");
            }
            catch (Exception e)
            {
                Notify($"SyveTia.ClosePort ({_id}) :: Error : {e.Message}");
            }
        }
    }
}
