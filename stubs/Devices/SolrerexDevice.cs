// A plain stand-in for a Solrerex fiscal register on its LAN protocol: one XML element per command,
// in windows-1251, sent in chunks of up to 534 characters, each on a new TCP connection (every chunk
// but the last ends with 0x17); the reply to the whole command goes out on the last connection,
// which is then closed. Root OK is success; an error is <ERROR No="n"/> with the register's codes.
// It keeps the state the 003 plug-in's jobs depend on (shift, documents, cash, drawer, marking check,
// documents waiting for the OFD / OISM / OKP servers) and prints one line per command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace FiscalDevices
{
    public sealed class SolrerexDevice : TcpStandIn
    {
        private static readonly Encoding DeviceEncoding = Encoding.GetEncoding(1251);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // VAT counters of GET INFO="1" by the TAX of ADD ITEM (1..6): tag and rate; 0% and "no VAT"
        // count the turnover.
        private static readonly (string Tag, int Rate)[] VatTags =
            { (null, 0), ("T1139", 22), ("T1140", 10), ("T1141", 22), ("T1142", 10), ("T1143", 0), ("T1183", 0) };

        private readonly List<string> _commands = new List<string>();
        private readonly StringBuilder _partial = new StringBuilder();
        private TimeSpan _clock;
        private string _note;
        private string _mark;
        private byte[] _markRequest;
        private int _okpRequest = 1;

        /// <param name="port">TCP port (0 = a free one, see Port after Start).</param>
        /// <param name="pendingOfd">Documents waiting for the OFD (GET INFO="OFD" COUNT).</param>
        /// <param name="pendingOism">Notifications waiting for the OISM (GET INFO="NOT" PENDING).</param>
        /// <param name="okpUpdate">The marking keys need an update (GET INFO="KEY" NeedUpdate="1").</param>
        /// <param name="serverPort">Port of the OFD/OISM/OKP server named by GET OFD, OISM and OKP.</param>
        public SolrerexDevice(int port, int pendingOfd = 0, int pendingOism = 0, bool okpUpdate = false, int serverPort = 0)
            : base(port)
        {
            FdNumber = 100 + pendingOfd;
            Ofd = new Outbox("OFD", pendingOfd, FdNumber - pendingOfd + 1, none: 49, busy: 48, idle: 52, notReady: 55, badReceipt: 58);
            Oism = new Outbox("OISM", pendingOism, 1, none: 74, busy: 73, idle: 76, notReady: 77, badReceipt: 79);
            OkpNeedUpdate = okpUpdate ? 1 : 0;
            ServerPort = serverPort;
        }

        // Settings: set before the plug-in connects.
        /// <summary>GET VER; the plug-in gates timezone (> 1.2.17), pay-in/out (> 1.2.13), cut (> 1.3.1).</summary>
        public string Version = "1.3.2";
        /// <summary>GET REG T1062: the registered tax systems, comma-separated.</summary>
        public string TaxSystems = "0";
        /// <summary>Ext of the DO MARK GET/TEST reply: 1 or 3 make DO MARK REQ hand out a request for the OISM.</summary>
        public int MarkExt;
        /// <summary>When set, DO MARK REQ answers this error: the device refuses the code.</summary>
        public int MarkRefusal;
        /// <summary>The OFD/OISM/OKP server (GET OFD, GET OISM, GET OKP; SET OFD changes it).</summary>
        public string ServerHost = "127.0.0.1";
        public int ServerPort;
        /// <summary>GET INFO="KEY" NeedUpdate (0, 1, or 2 = 60 days passed); DO OKP LOAD clears it.</summary>
        public int OkpNeedUpdate;
        /// <summary>DO OKP LOAD first answers error 448 (repeat the key update) this many times.</summary>
        public int OkpRepeats;
        /// <summary>When set, GET INFO="KEY" carries it as URL (the plug-in then connects there).</summary>
        public string OkpUrl;

        // State.
        public bool ShiftOpen;
        /// <summary>Reported as STATE 9 while the shift is open; receipts then fail with 38.</summary>
        public bool ShiftExpired;
        public int ShiftNumber;
        /// <summary>Number of the last fiscal document (shift open/close, receipt, correction).</summary>
        public int FdNumber;
        /// <summary>Number of non-fiscal (DO CHECK TXT) documents closed.</summary>
        public int TxtNumber;
        /// <summary>Receipts and corrections made in the shift (GET INFO="0" COUNT).</summary>
        public int ReceiptsInShift;
        /// <summary>Cash in the drawer, kopecks. It goes to 0 when a shift opens.</summary>
        public long Cash;
        /// <summary>Set by DEVICE JOB="4"; the next DEVICE JOB="5" reports it, then it is closed.</summary>
        public bool DrawerOpen;
        public string Cashier = "";
        public string CashierInn = "";
        public int Paper = 80;
        public int Font;
        /// <summary>CLIENT of GET OFD (0 internal, 1 external); the plug-in sets 1.</summary>
        public int OfdClient;
        public string LastFiscalSign;
        /// <summary>The open document, or null.</summary>
        public Receipt Document;
        /// <summary>Per TYPE (index 1..4) of the current shift, for GET INFO="1".</summary>
        public Sums[] ShiftSums = NewSums();
        /// <summary>Per TYPE (index 1..4) of the current shift, for GET INFO="2".</summary>
        public Sums[] CorrectionSums = NewSums();
        public readonly Outbox Ofd;
        public readonly Outbox Oism;

        public int PendingOfd => Ofd.Pending;
        public int PendingOism => Oism.Pending;

        /// <summary>The commands received so far, as XML text.</summary>
        public string[] Commands
        {
            get { lock (_commands) return _commands.ToArray(); }
        }

        public string Serial => $"0099{Port:D8}";
        public string FnNumber => $"99990789{Port:D8}";
        public int LineLength => Paper == 80 ? (Font == 0 ? 48 : 64) : (Font == 0 ? 32 : 42);

        /// <summary>
        /// The message the fiscal drive hands out for a document: "KIND NUMBER " and filler bytes
        /// made from the number, 600 to 1500 bytes long, so that some need more than one READ.
        /// </summary>
        public static byte[] MakeDocument(string kind, int number)
        {
            var head = Encoding.ASCII.GetBytes($"{kind} {number} ");
            var length = 600 + Math.Abs(number % 4) * 300;
            return head.Concat(Enumerable.Range(0, length - head.Length).Select(i => (byte)(number * 7 + i))).ToArray();
        }

        protected override void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var chunk = new MemoryStream();
            var buffer = new byte[4096];
            while (true)
            {
                int read;
                try
                {
                    read = stream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception e) when (e is IOException || e is SocketException)
                {
                    read = -1; // ReceiveTimeout: the client went quiet
                }

                if (read <= 0)
                {
                    if (chunk.Length > 0)
                    {
                        Print($"SOLREREX WARNING incomplete command dropped: {_partial}{DeviceEncoding.GetString(chunk.ToArray())}");
                        _partial.Clear();
                        if (read < 0)
                        {
                            Send(stream, Error(99));
                        }
                    }

                    return;
                }

                chunk.Write(buffer, 0, read);
                var bytes = chunk.ToArray();
                if (bytes[bytes.Length - 1] == 0x17)
                {
                    _partial.Append(DeviceEncoding.GetString(bytes, 0, bytes.Length - 1));
                    return; // a part; the client sends the next one on a new connection
                }

                XElement command;
                try
                {
                    command = XElement.Parse(_partial + DeviceEncoding.GetString(bytes));
                }
                catch (XmlException)
                {
                    continue; // not all of it has arrived yet
                }

                _partial.Clear();
                Send(stream, Answer(command));
                return;
            }
        }

        private static void Send(Stream stream, XElement reply)
        {
            var data = DeviceEncoding.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
            stream.Write(data, 0, data.Length);
        }

        /// <summary>Answers one command; public so that a test can drive the state without TCP.</summary>
        public XElement Answer(XElement command)
        {
            lock (_commands) _commands.Add(command.ToString(SaveOptions.DisableFormatting));
            _note = null;
            XElement reply;
            try
            {
                reply = Handle(command);
            }
            catch (DeviceError e)
            {
                reply = Error(e.No);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                reply = Error(200); // a parameter that does not parse
            }

            if (reply == null)
            {
                reply = Error(99);
                Print($"SOLREREX WARNING unknown command {Shorten(command)} -> {reply}");
                return reply;
            }

            Print($"SOLREREX {Shorten(command)} -> {Shorten(reply)}{(_note == null ? "" : " | " + _note)}");
            return reply;
        }

        private XElement Handle(XElement c)
        {
            var name = c.FirstAttribute?.Name.LocalName;
            var value = c.FirstAttribute?.Value;
            switch (c.Name.LocalName)
            {
                case "GET": return Get(name, value);
                case "SET": return Set(c, name, value);
                case "ADD": return Add(c, name, value);
                case "DEVICE": return Device(value);
                case "MAKE": return name == "REPORT" && value == "X" ? Ok() : null;
                case "PRINT":
                case "PAGECUT":
                case "CUT":
                    return Ok();
                case "DO":
                    switch (name)
                    {
                        case "CHECK": return Check(c, value);
                        case "SHIFT": return Shift(value);
                        case "MARK": return Mark(c, value);
                        case "OFD": return Exchange(Ofd, c, value);
                        case "OISM": return Exchange(Oism, c, value);
                        case "OKP": return Okp(c, value);
                    }

                    break;
            }

            return null;
        }

        private XElement Get(string name, string value)
        {
            var now = DateTime.Now + _clock;
            switch (name)
            {
                case "DEV": return Ok(("DEV", "SOLREREX"));
                case "DATE":
                case "TIME":
                    return Ok(("DATE", now.ToString("yyyy-MM-dd", Inv)), ("TIME", now.ToString("HH:mm:ss", Inv)));
                case "VER": return Ok(("VER", Version), ("SERIAL", Serial));
                case "PRINTER": return Ok(("PRINTER", 1), ("BAUDRATE", 115200), ("PAPER", Paper), ("FONT", Font), ("LENGTH", LineLength));
                case "CASHIER": return Ok(("CASHIER", Cashier), ("INN", CashierInn));
                case "POWER": return Ok(("POWER", 1));
                case "REG": return Ok(("REG", $"00000001{Port:D8}"), ("FD", 1), ("T1062", TaxSystems), ("MODE", 0));
                case "OFD": return Ok(("OFD", ServerHost), ("PORT", ServerPort), ("CLIENT", OfdClient), ("TimerFN", 60), ("TimerOFD", 10));
                case "OISM": return Ok(("OISM", ServerHost), ("PORT", ServerPort));
                case "OKP": return Ok(("OKP", ServerHost), ("PORT", ServerPort));
                case "DOC":
                    var d = Document;
                    var type = d == null || d.Kind == "TXT" ? 0 : d.Kind == "CORR" ? 31 : 3;
                    return Ok(("FD", FdNumber), ("TXT", TxtNumber), ("STATE", d == null ? 0 : 1), ("TYPE", type), ("SIZE", d?.Items ?? 0));
                case "INFO":
                    switch (value)
                    {
                        case "0":
                            return Ok(("SHIFT", ShiftNumber), ("FD", FdNumber), ("COUNT", ReceiptsInShift),
                                    ("STATE", !ShiftOpen ? 0 : ShiftExpired ? 9 : 1))
                                .With(new XElement("CASH", new XAttribute("TOTAL", Cash)),
                                    new XElement("OFD", new XAttribute("COUNT", Ofd.Pending), new XAttribute("FIRST", Ofd.FirstWaiting)));
                        case "1": return Totals(ShiftSums);
                        case "2": return Totals(CorrectionSums);
                        case "FN":
                            return Ok(("FN", FnNumber), ("FFD", "1.2"), ("PHASE", "0x3"), ("REG", $"00000001{Port:D8}"),
                                ("VALID", now.AddYears(1).ToString("yyyy-MM-dd", Inv)), ("LAST", FdNumber),
                                ("DATE", now.ToString("yyyy-MM-dd", Inv)), ("TIME", now.ToString("HH:mm:ss", Inv)));
                        case "OFD":
                            return Ok(("FN", FnNumber), ("COUNT", Ofd.Pending), ("FIRST", Ofd.FirstWaiting),
                                ("DATE", now.ToString("yyyy-MM-dd", Inv)), ("TIME", now.ToString("HH:mm:ss", Inv)));
                        case "NOT":
                            return Ok(("NOTICE", Oism.Pending > 0 ? 1 : 0), ("PENDING", Oism.Pending), ("FIRST", Oism.FirstWaiting), ("STORAGE", 0));
                        case "MRK":
                            return Ok(("MARK", 1), ("NOTICE", Oism.Pending > 0 ? 1 : 0), ("WARNING", 0), ("KEEP", 0), ("HOLDS", 0), ("PENDING", Oism.Pending));
                        case "KEY":
                            var key = Ok(("Ext", 0), ("NeedUpdate", OkpNeedUpdate), ("D7", 0), ("DATE", now.ToString("yyyy-MM-dd", Inv)), ("Time", now.ToString("HH:mm", Inv)));
                            return OkpUrl == null ? key : key.With(new XElement("URL", OkpUrl));
                    }

                    break;
            }

            return null;
        }

        private XElement Set(XElement c, string name, string value)
        {
            switch (name)
            {
                case "DATE":
                case "TIME":
                    if (!DateTime.TryParseExact($"{c.Attribute("DATE")?.Value} {c.Attribute("TIME")?.Value}", "yyyy-MM-dd HH:mm:ss", Inv, DateTimeStyles.None, out var set))
                    {
                        throw Fail(204);
                    }

                    _clock = set - DateTime.Now;
                    break;
                case "CASHIER":
                    Cashier = value;
                    CashierInn = c.Attribute("INN")?.Value ?? "";
                    break;
                case "PRINTER":
                    var paper = Int(c, "PAPER");
                    var font = Int(c, "FONT");
                    if (paper != 80 && paper != 57)
                    {
                        throw Fail(512);
                    }

                    if (font != 0 && font != 1)
                    {
                        throw Fail(200);
                    }

                    Paper = paper;
                    Font = font;
                    break;
                case "OFD":
                    ServerHost = value;
                    ServerPort = Int(c, "PORT");
                    OfdClient = c.Attribute("CLIENT") == null ? OfdClient : Int(c, "CLIENT");
                    break;
            }

            return Ok();
        }

        private XElement Device(string job)
        {
            switch (job)
            {
                case "3": return Ok();
                case "4":
                    DrawerOpen = true;
                    return Ok();
                case "5":
                    var open = DrawerOpen;
                    DrawerOpen = false;
                    return Ok(("DRAWER", open ? 1 : 0));
            }

            return null;
        }

        private XElement Shift(string what)
        {
            if (what != "OPEN" && what != "CLOSE")
            {
                return null;
            }

            if (Document != null)
            {
                throw Fail(22);
            }

            if (ShiftOpen == (what == "OPEN"))
            {
                throw Fail(ShiftOpen ? 20 : 21);
            }

            FdNumber++;
            ShiftOpen = what == "OPEN";
            ShiftExpired = false;
            if (ShiftOpen)
            {
                ShiftNumber++;
                ReceiptsInShift = 0;
                Cash = 0;
                ShiftSums = NewSums();
                CorrectionSums = NewSums();
            }

            _note = $"shift {ShiftNumber} {(ShiftOpen ? "opened" : "closed")}, FD {FdNumber}, cash {Money(Cash)}";
            return Ok(("SHIFT", ShiftNumber), ("FD", FdNumber));
        }

        private XElement Check(XElement c, string what)
        {
            var r = Document;
            switch (what)
            {
                case "OPEN":
                case "CORR":
                    if (r != null)
                    {
                        throw Fail(22);
                    }

                    if (!ShiftOpen || ShiftExpired)
                    {
                        throw Fail(ShiftOpen ? 38 : 21);
                    }

                    if (Cashier == "")
                    {
                        throw Fail(126);
                    }

                    var type = Int(c, "TYPE");
                    if (type < 1 || type > 4)
                    {
                        throw Fail(108);
                    }

                    if (!TaxSystems.Split(',').Select(s => s.Trim()).Contains(c.Attribute("TAX")?.Value))
                    {
                        throw Fail(107);
                    }

                    // A correction takes items at once; a receipt after DO CHECK="BEGIN".
                    Document = new Receipt(what == "OPEN" ? "CHECK" : "CORR", type) { Begun = what == "CORR" };
                    _note = $"{(what == "OPEN" ? "receipt" : "correction")} of type {type} opened, cashier {Cashier}";
                    return Ok();
                case "TXT":
                    if (r != null)
                    {
                        throw Fail(22);
                    }

                    Document = new Receipt("TXT", 0);
                    return Ok();
                case "BEGIN":
                    Fiscal(r);
                    if (r.Kind != "CHECK" || r.Begun)
                    {
                        throw Fail(43);
                    }

                    r.Begun = true;
                    return Ok();
                case "PAY":
                    Fiscal(r);
                    if (r.Items == 0)
                    {
                        throw Fail(42);
                    }

                    r.Paid = new[] { "PA", "PB", "PC", "PD", "PE" }.Select(p => c.Attribute(p) == null ? 0 : Long(c, p)).ToArray();
                    r.Round = c.Attribute("ROUND") == null ? 0 : Long(c, "ROUND");
                    if (r.Round < 0 || r.Round > 99)
                    {
                        throw Fail(142);
                    }

                    _note = $"cash {Money(r.Paid[0])}, card {Money(r.Paid[1])}, prepaid {Money(r.Paid[2])}, credit {Money(r.Paid[3])}, " +
                            $"other {Money(r.Paid[4])}, rounding {Money(r.Round)}, total {Money(r.Total)}";
                    return Ok();
                case "END":
                    Fiscal(r);
                    if (r.Items == 0)
                    {
                        throw Fail(42);
                    }

                    Settle(r);
                    return Ok(("FD", FdNumber), ("FP", LastFiscalSign));
                case "CLOSE":
                    if (r == null)
                    {
                        throw Fail(37);
                    }

                    if (r.Kind == "TXT")
                    {
                        Cash += r.CashMove;
                        TxtNumber++;
                        _note = $"text document {TxtNumber} closed, drawer {Money(Cash)}";
                    }
                    else if (!r.Ended)
                    {
                        throw Fail(43);
                    }

                    Document = null;
                    return Ok();
                case "CANCEL":
                    if (r == null)
                    {
                        throw Fail(37);
                    }

                    _note = $"{r.Kind} document cancelled";
                    Document = null;
                    return Ok();
            }

            return null;
        }

        /// <summary>DO CHECK="END": checks the payments and makes the fiscal document.</summary>
        private void Settle(Receipt r)
        {
            var due = r.Total - r.Round;
            var paid = r.Paid.Sum();
            if (paid < due)
            {
                throw Fail(121);
            }

            var change = paid - due;
            if (change > r.Paid[0])
            {
                throw Fail(122); // only cash gives change
            }

            var cash = r.Paid[0] - change;
            Cash += r.Type == 1 || r.Type == 4 ? cash : -cash;
            var sums = (r.Kind == "CORR" ? CorrectionSums : ShiftSums)[r.Type];
            sums.Count++;
            sums.Total += due;
            sums.Cash += cash;
            sums.Card += r.Paid[1];
            sums.Prepaid += r.Paid[2];
            sums.Credit += r.Paid[3];
            sums.Other += r.Paid[4];
            for (var tax = 1; tax < VatTags.Length; tax++)
            {
                sums.ByTax[tax] += r.ByTax[tax];
            }

            FdNumber++;
            ReceiptsInShift++;
            LastFiscalSign = ((FdNumber * 1000003L + due) % 4294967296L).ToString(Inv);
            r.Ended = true;
            _note = $"FD {FdNumber}, total {Money(due)}, change {Money(change)}, drawer {Money(Cash)}, FP {LastFiscalSign}";
        }

        private XElement Add(XElement c, string name, string value)
        {
            var r = Document;
            switch (name)
            {
                case "ITEM":
                    if (r == null || r.Kind == "TXT")
                    {
                        throw Fail(33);
                    }

                    if (!r.Begun || r.Ended)
                    {
                        throw Fail(43);
                    }

                    var quantity = decimal.Parse(value, NumberStyles.Number, Inv);
                    var price = Long(c, "PRICE");
                    var tax = Int(c, "TAX");
                    if (quantity <= 0 || price < 0 || tax < 1 || tax > 10)
                    {
                        throw Fail(quantity <= 0 ? 114 : price < 0 ? 115 : 117);
                    }

                    // The item's cost is the TOTAL sent (price x quantity when none is sent); the
                    // difference to price x quantity counts as discount (OFF).
                    var computed = (long)Math.Round(price * quantity, MidpointRounding.AwayFromZero);
                    var total = c.Attribute("TOTAL") == null ? computed : Long(c, "TOTAL");
                    r.Items++;
                    r.Total += total;
                    r.Off += computed - total;
                    if (tax < VatTags.Length)
                    {
                        r.ByTax[tax] += total;
                    }

                    r.Lines.Add(c.Element("NAME")?.Value);
                    _note = $"{quantity.ToString(Inv)} x {Money(price)} = {Money(total)}, receipt {Money(r.Total)}";
                    return Ok(("TOTAL", r.Total), ("ROUND", r.Total % 100), ("OFF", r.Off), ("ITEMS", r.Items));
                case "CASH":
                    if (r?.Kind != "TXT")
                    {
                        throw Fail(33);
                    }

                    if (!ShiftOpen)
                    {
                        throw Fail(21);
                    }

                    var amount = long.Parse(value, NumberStyles.AllowLeadingSign, Inv);
                    r.CashMove += amount;
                    _note = $"cash {(amount < 0 ? "out" : "in")} {Money(Math.Abs(amount))}";
                    return Ok();
                case "FORM":
                case "BAR":
                    r?.Lines.Add(c.Element(name == "FORM" ? "TEXT" : "VAL")?.Value);
                    return Ok();
                case "LINE":
                case "BLANK":
                case "DATA":
                case "PIC":
                    return Ok();
            }

            return null;
        }

        private XElement Mark(XElement c, string what)
        {
            switch (what)
            {
                case "GET":
                case "TEST":
                case "TRY":
                    var code = FromHex(c.Element("KM")?.Value);
                    if (code == null || code.Length == 0)
                    {
                        throw Fail(208);
                    }

                    _mark = Encoding.UTF8.GetString(code);
                    _markRequest = null;
                    var (res, t2004) = CheckMark(_mark);
                    _note = $"code of {_mark.Length} characters: RES {res}, T2004 {t2004}";
                    return Ok(("Ext", MarkExt), ("RES", res), ("T2004", $"0x{t2004:X}"), ("T2105", 0));
                case "REQ":
                    if (_mark == null || MarkRefusal > 0)
                    {
                        throw Fail(_mark == null ? 451 : MarkRefusal);
                    }

                    if (MarkExt == 1 || MarkExt == 3)
                    {
                        _markRequest = Encoding.UTF8.GetBytes("MARK " + _mark);
                        return Block(_markRequest);
                    }

                    return MarkResult();
                case "LOAD":
                    if (_markRequest == null)
                    {
                        throw Fail(451);
                    }

                    CheckReceipt(c, _markRequest, 58);
                    _markRequest = null;
                    return MarkResult();
                case "SAVE":
                    return _mark == null ? throw Fail(451) : Ok();
                case "SET":
                case "RESET":
                    _mark = null;
                    _markRequest = null;
                    return Ok();
            }

            return null;
        }

        /// <summary>
        /// The drive's own check, from the code: up to 14 characters (a bare GTIN) is not checked
        /// (RES 1); a code with GS separators is checked and valid (RES 0, T2004 0x3); a longer code
        /// without them cannot be checked (RES 3, no 91/92 parts).
        /// </summary>
        private static (int Res, int T2004) CheckMark(string code) =>
            code.Length <= 14 ? (1, 0) : code.IndexOf('\u001d') >= 0 ? (0, 3) : (3, 0);

        private XElement MarkResult()
        {
            var (res, t2004) = CheckMark(_mark);
            return Ok(("RES", res), ("T2004", $"0x{t2004:X}"), ("T2106", t2004 == 3 ? "0xF" : "0x0"), ("T2109", 1));
        }

        private XElement Exchange(Outbox box, XElement c, string what)
        {
            switch (what)
            {
                case "CANCEL":
                    box.Reading = false;
                    return Ok();
                case "BEGIN":
                    if (box.Pending < 1 || box.Reading)
                    {
                        throw Fail(box.Pending < 1 ? box.None : box.Busy);
                    }

                    box.Reading = true;
                    _note = $"{box.Kind} document {box.First} of {box.Pending} waiting";
                    return Ok(("LENGTH", box.Current.Length));
                case "READ":
                    if (!box.Reading)
                    {
                        throw Fail(box.Idle);
                    }

                    var offset = Int(c, "OFFSET");
                    var length = Int(c, "LENGTH");
                    var document = box.Current;
                    if (offset < 0 || length < 1 || offset + length > document.Length)
                    {
                        throw Fail(409);
                    }

                    return Block(document.Skip(offset).Take(length).ToArray());
                case "END":
                    if (!box.Reading)
                    {
                        throw Fail(box.Idle);
                    }

                    box.Reading = false;
                    return Ok();
                case "LOAD":
                    if (box.Pending < 1)
                    {
                        throw Fail(box.NotReady);
                    }

                    CheckReceipt(c, box.Current, box.BadReceipt);
                    box.Reading = false;
                    box.Pending--;
                    box.First++;
                    box.Loaded++;
                    _note = $"{box.Kind} receipt accepted, {box.Pending} waiting";
                    return Ok();
            }

            return null;
        }

        private XElement Okp(XElement c, string what)
        {
            var request = MakeDocument("OKP", _okpRequest);
            switch (what)
            {
                case "READ":
                    return Block(request);
                case "LOAD":
                    CheckReceipt(c, request, 436);
                    _okpRequest++;
                    if (OkpRepeats > 0)
                    {
                        OkpRepeats--;
                        throw Fail(448);
                    }

                    OkpNeedUpdate = 0;
                    _note = "marking keys updated";
                    return Ok();
            }

            return null;
        }

        /// <summary>A server's reply loaded back (hex, LENGTH bytes) must be OfdServer's receipt for the message.</summary>
        private static void CheckReceipt(XElement c, byte[] message, int error)
        {
            var data = FromHex(c.Value);
            var length = c.Attribute("LENGTH");
            if (data == null || (length != null && length.Value != data.Length.ToString(Inv)) || !data.SequenceEqual(OfdServer.Acknowledge(message)))
            {
                throw Fail(error);
            }
        }

        private static void Fiscal(Receipt r)
        {
            if (r == null || r.Kind == "TXT")
            {
                throw Fail(33);
            }

            if (r.Ended)
            {
                throw Fail(43);
            }
        }

        private XElement Totals(Sums[] s)
        {
            XElement Part(string name, Sums a, Sums b)
            {
                string Pair(Func<Sums, long> f) => $"{f(a)}|{f(b)}";
                var part = new XElement(name,
                    new XAttribute("COUNT", Pair(x => x.Count)), new XAttribute("TOTAL", Pair(x => x.Total)),
                    new XAttribute("T1136", Pair(x => x.Cash)), new XAttribute("T1138", Pair(x => x.Card)),
                    new XAttribute("T1218", Pair(x => x.Prepaid)), new XAttribute("T1219", Pair(x => x.Credit)),
                    new XAttribute("T1220", Pair(x => x.Other)));
                for (var tax = 1; tax < VatTags.Length; tax++)
                {
                    var (tag, rate) = VatTags[tax];
                    part.Add(new XAttribute(tag, Pair(x => rate == 0 ? x.ByTax[tax] : (long)Math.Round(x.ByTax[tax] * rate / (100m + rate), MidpointRounding.AwayFromZero))));
                }

                return part;
            }

            return Ok(("SHIFT", ShiftNumber)).With(Part("INCOME", s[1], s[2]), Part("PAYOUT", s[3], s[4]), new XElement("CASH", new XAttribute("TOTAL", Cash)));
        }

        private static XElement Ok(params (string Name, object Value)[] attributes) =>
            new XElement("OK", attributes.Select(a => new XAttribute(a.Name, Convert.ToString(a.Value, Inv))));

        private static XElement Error(int no) => new XElement("ERROR", new XAttribute("No", no));

        private static XElement Block(byte[] data) =>
            new XElement("OK", new XAttribute("LENGTH", data.Length), string.Concat(data.Select(b => b.ToString("X2"))));

        private static DeviceError Fail(int no) => new DeviceError(no);

        private static int Int(XElement c, string name) =>
            int.Parse(c.Attribute(name)?.Value ?? throw Fail(97), NumberStyles.AllowLeadingSign, Inv);

        private static long Long(XElement c, string name) =>
            long.Parse(c.Attribute(name)?.Value ?? throw Fail(97), NumberStyles.AllowLeadingSign, Inv);

        private static string Money(long kopecks) => (kopecks / 100m).ToString("0.00", Inv);

        private static Sums[] NewSums() => Enumerable.Range(0, 5).Select(_ => new Sums()).ToArray();

        private static byte[] FromHex(string hex)
        {
            hex = hex?.Trim() ?? "";
            if (hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
            {
                return null;
            }

            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        /// <summary>The command for the printed line: marking codes decoded, long hex bodies cut short.</summary>
        private static string Shorten(XElement e)
        {
            var copy = new XElement(e);
            foreach (var x in copy.DescendantsAndSelf().Where(x => !x.HasElements).ToList())
            {
                if (x.Name == "KM")
                {
                    var code = FromHex(x.Value);
                    x.Value = code == null ? x.Value : "[" + Encoding.UTF8.GetString(code).Replace("\u001d", "{GS}") + "]";
                }
                else if (x.Value.Length > 64 && x.Value.All(Uri.IsHexDigit))
                {
                    x.Value = $"[{x.Value.Length} characters]";
                }
            }

            return copy.ToString(SaveOptions.DisableFormatting);
        }

        private sealed class DeviceError : Exception
        {
            public readonly int No;

            public DeviceError(int no) : base($"error {no}")
            {
                No = no;
            }
        }
    }

    /// <summary>An open document: a receipt (CHECK), a correction (CORR) or a text document (TXT).</summary>
    public sealed class Receipt
    {
        public Receipt(string kind, int type)
        {
            Kind = kind;
            Type = type;
        }

        public readonly string Kind;
        /// <summary>1 income, 2 refund of income, 3 expense, 4 refund of expense.</summary>
        public readonly int Type;
        public bool Begun;
        public bool Ended;
        public int Items;
        /// <summary>Kopecks: sum of the items' TOTAL, their discount from price x quantity, rounding off.</summary>
        public long Total;
        public long Off;
        public long Round;
        /// <summary>Kopecks paid: PA cash, PB card, PC prepaid, PD credit, PE other.</summary>
        public long[] Paid = new long[5];
        /// <summary>Kopecks of ADD CASH in a text document (pay-in / pay-out).</summary>
        public long CashMove;
        public readonly long[] ByTax = new long[11];
        /// <summary>Item names and text lines, in order.</summary>
        public readonly List<string> Lines = new List<string>();
    }

    /// <summary>Counters of one document type in a shift (kopecks).</summary>
    public sealed class Sums
    {
        public int Count;
        public long Total, Cash, Card, Prepaid, Credit, Other;
        public readonly long[] ByTax = new long[11];
    }

    /// <summary>Documents the fiscal drive keeps for one server: OFD documents or OISM notifications.</summary>
    public sealed class Outbox
    {
        internal readonly int None, Busy, Idle, NotReady, BadReceipt;

        public Outbox(string kind, int pending, int first, int none, int busy, int idle, int notReady, int badReceipt)
        {
            Kind = kind;
            Pending = pending;
            First = first;
            None = none;
            Busy = busy;
            Idle = idle;
            NotReady = notReady;
            BadReceipt = badReceipt;
        }

        public readonly string Kind;
        /// <summary>Documents waiting; LOAD of a good receipt takes one off.</summary>
        public int Pending;
        /// <summary>Number of the first waiting document.</summary>
        public int First;
        /// <summary>Between BEGIN and END (or CANCEL).</summary>
        public bool Reading;
        /// <summary>Receipts accepted so far.</summary>
        public int Loaded;

        public int FirstWaiting => Pending > 0 ? First : 0;
        public byte[] Current => SolrerexDevice.MakeDocument(Kind, First);
    }

    internal static class XElementExtensions
    {
        public static XElement With(this XElement e, params object[] content)
        {
            e.Add(content);
            return e;
        }
    }
}
