// A plain stand-in for a Novitus fiscal printer on its XML protocol over TCP: one persistent
// connection, each request a <packet>...</packet> in windows-1250 with no framing or checksum,
// holding one or more commands. A reply is sent (one write, or two with SplitReplies; wrapped in
// <packet>) only for the requests whose answer the 004 plug-in reads; a failed command is reported by <enq
// lastcommanderror="yes"/> and its code by <error action="get"/>. It keeps the state the 004
// plug-in's jobs depend on (open receipt or invoice, cash, receipt number, cashier, day totals per
// PTU, drawer) and prints one line per command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace FiscalDevices
{
    public sealed class NovitusDevice : TcpStandIn
    {
        private static readonly Encoding DeviceEncoding = Encoding.GetEncoding(1250);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Regex BareAmpersand = new Regex("&(?!(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)");

        /// <summary>The texts for which NovitusWorker.Request reads no answer (it matches them in the request).</summary>
        private static readonly string[] Unanswered =
        {
            "<item name", "<invoice invoicetype=\"invoice\" action=\"begin\"", "<receipt action", "<report type",
            "<cashier action=log", "<cash action", "<additional type", "<invoice action=\"close\"", "<payment type",
            "<discount value", "<line type", "<container", "<line>", "silent", "<control action"
        };

        /// <summary>Queries: they never fail and leave the last command's error as it is.</summary>
        private static readonly string[] Queries = { "enq", "dle", "dle2", "info", "deviceinfo" };

        // The stand-in's own error codes (all are in the plug-in's NovitusErr table).
        public const int ErrUnknownCommand = 1;
        public const int ErrBadValue = 2;
        public const int ErrTransactionOpen = 1001;
        public const int ErrNoTransaction = 1002;
        public const int ErrTotalMismatch = 1003;
        public const int ErrNotEnoughCash = 1004;

        private readonly List<(int Error, string Element, string Action)> _failures = new List<(int, string, string)>();
        private readonly List<string> _unanswered = new List<string>();
        private string _note;

        /// <param name="port">TCP port (0 = a free one, see Port after Start).</param>
        public NovitusDevice(int port) : base(port)
        {
        }

        // Status bits of <dle2/> (the plug-in refuses to work while WaitingForUser).
        public bool Online = true, PaperError, PrinterError, PaperNearEnd, WaitingForUser;
        public string Version = "3.10";
        /// <summary>Each reply goes in two writes, the second holding the end of its closing tag.</summary>
        public bool SplitReplies;

        // State.
        /// <summary>The open receipt or invoice, or null.</summary>
        public Document Current;
        public bool InTransaction => Current != null;
        /// <summary>Cash in the drawer: cash payments of receipts (less change), pay-ins, less pay-outs.</summary>
        public decimal Cash;
        /// <summary>Number of the last receipt or invoice closed.</summary>
        public int LastReceipt;
        public int LastInvoice;
        /// <summary>Receipts and invoices since the last daily report.</summary>
        public int ReceiptCount;
        /// <summary>Daily reports made.</summary>
        public int ResetCount;
        /// <summary>Sales since the last daily report per PTU A..E (gross, after item discounts).</summary>
        public readonly decimal[] Ptu = new decimal[5];
        public string CashierName = "";
        public bool CashierLogged;
        /// <summary>Opened by <control action="drawer"/>; reported open once by <info action="drawer"/>, then shut.</summary>
        public bool DrawerOpen;
        /// <summary>Code of the last command that failed, kept until another fails (<error action="get"/>); 0 = none.</summary>
        public int LastError;
        /// <summary>The last command (not a query) failed.</summary>
        public bool LastCommandError;

        public string UniqueNo => $"NOV{Port:D8}";

        /// <summary>
        /// Makes the next command that matches fail with the error code, without changing the state:
        /// element null matches any command but the queries, action null any action.
        /// </summary>
        public void FailNext(int error, string element = null, string action = null)
        {
            lock (_failures) _failures.Add((error, element, action));
        }

        /// <summary>
        /// Leaves the next request of each element named unanswered, in this order (a device that does not answer).
        /// </summary>
        public void AnswerNot(params string[] elements)
        {
            lock (_unanswered) _unanswered.AddRange(elements);
        }

        protected override void Serve(TcpClient client)
        {
            client.ReceiveTimeout = 0; // one persistent connection, idle between commands
            var stream = client.GetStream();
            var received = new StringBuilder();
            var buffer = new byte[4096];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                received.Append(DeviceEncoding.GetString(buffer, 0, read));
                int end;
                while ((end = received.ToString().IndexOf("</packet>", StringComparison.Ordinal)) >= 0)
                {
                    var request = received.ToString(0, end + 9);
                    received.Remove(0, end + 9);
                    var reply = Answer(request);
                    if (reply != null)
                    {
                        var data = DeviceEncoding.GetBytes(reply);
                        var first = SplitReplies ? data.Length - 4 : data.Length;
                        stream.Write(data, 0, first);
                        if (first < data.Length)
                        {
                            Thread.Sleep(100);
                            stream.Write(data, first, data.Length - first);
                        }
                    }
                }
            }
        }

        /// <summary>Handles one request packet; returns the reply packet, or null when the client reads none.</summary>
        public string Answer(string request)
        {
            var start = request.IndexOf("<packet", StringComparison.Ordinal);
            XElement packet;
            try
            {
                packet = XElement.Parse(BareAmpersand.Replace(start < 0 ? request : request.Substring(start), "&amp;"));
            }
            catch (XmlException e)
            {
                Print($"NOVITUS WARNING bad packet dropped ({e.Message}): {request}");
                return null;
            }

            var answered = !Unanswered.Any(request.Contains);
            lock (_unanswered)
            {
                if (answered && _unanswered.Count > 0 && packet.Elements().FirstOrDefault()?.Name.LocalName == _unanswered[0])
                {
                    _unanswered.RemoveAt(0);
                    answered = false;
                }
            }
            var replies = new List<XElement>();
            foreach (var command in packet.Elements().SelectMany(e => e.Name.LocalName == "container" && e.HasElements ? e.Elements() : new[] { e }))
            {
                var reply = Execute(command);
                Print($"NOVITUS {Show(command)}{(answered ? " -> " + Show(reply) : "")}{(_note == null ? "" : " | " + _note)}");
                replies.Add(reply);
            }

            return answered ? new XElement("packet", replies).ToString(SaveOptions.DisableFormatting) : null;
        }

        /// <summary>Runs one command; a failure sets the error flags and leaves the state as it was.</summary>
        private XElement Execute(XElement c)
        {
            _note = null;
            var name = c.Name.LocalName;
            var action = (string)c.Attribute("action");
            var query = Queries.Contains(name) || (name == "error" && action == "get") || (name == "cashier" && action == "state");
            if (query)
            {
                return Query(c, name, action);
            }

            try
            {
                lock (_failures)
                {
                    var i = _failures.FindIndex(f => (f.Element == null || f.Element == name) && (f.Action == null || f.Action == action));
                    if (i >= 0)
                    {
                        var error = _failures[i].Error;
                        _failures.RemoveAt(i);
                        throw new DeviceError(error, "injected");
                    }
                }

                Command(c, name, action);
                LastCommandError = false;
            }
            catch (DeviceError e)
            {
                Fail(e.No, e.Message);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                Fail(ErrBadValue, "bad value: " + e.Message);
            }

            return new XElement(name, action == null ? null : new XAttribute("action", action));
        }

        private void Fail(int error, string why)
        {
            LastCommandError = true;
            LastError = error;
            _note = $"ERROR {error} ({why})" + (_note == null ? "" : ", " + _note);
        }

        private XElement Query(XElement c, string name, string action)
        {
            switch (name)
            {
                case "enq":
                    return new XElement("enq", Yes("fiscal", true), Yes("lastcommanderror", LastCommandError),
                        Yes("intransaction", InTransaction), Yes("lasttransactioncorrect", true));
                case "dle":
                case "dle2":
                    var dle = new XElement(name, Yes("online", Online), Yes("papererror", PaperError), Yes("printererror", PrinterError));
                    return name == "dle" ? dle : dle.With(new XAttribute("lasterror", LastError), new XAttribute("printout_count", LastReceipt),
                        new XAttribute("receiptcount", ReceiptCount), Yes("pending_report", false), Yes("waiting_for_user_action", WaitingForUser),
                        Yes("in_menu", false), Yes("head_open", false), Yes("intransaction", InTransaction), Yes("additional_lines_mode", false),
                        Yes("is_compressing_data", false), Yes("is_printing", false), Yes("paper_near_end", PaperNearEnd));
                case "error":
                    _note = $"last error {LastError}";
                    return new XElement("error", new XAttribute("action", "get"), new XAttribute("value", LastError));
                case "cashier":
                    _note = CashierLogged ? $"cashier {CashierName} logged in" : "no cashier logged in";
                    return new XElement("cashier", new XAttribute("cash_number", 1), new XAttribute("logged", CashierLogged ? 1 : 0), CashierName);
                case "deviceinfo":
                    return new XElement("deviceinfo", new XAttribute("action", action ?? "general"), new XAttribute("devicename", "NOVITUS STAND-IN"),
                        new XAttribute("version", Version), new XAttribute("moduleprinterversion", Version), new XAttribute("systemname", "stand-in"),
                        new XAttribute("systemversion", Version), new XAttribute("displaycount", 1), new XAttribute("displaylen", 20),
                        new XAttribute("ecopy", "yes"), new XAttribute("fiscalsize", 40));
            }

            // info
            var now = DateTime.Now;
            switch (action)
            {
                case "checkout":
                    _note = $"cash {Money(Cash)}, last receipt {LastReceipt}, PTU {string.Join(" ", Ptu.Select((v, i) => $"{(char)('A' + i)} {Money(v)}"))}";
                    return new XElement("info", new XAttribute("action", "checkout"), new XAttribute("type", (string)c.Attribute("type") ?? ""),
                        new XAttribute("lasterror", LastError), Yes("isfiscal", true), Yes("receiptopen", InTransaction),
                        new XAttribute("lastreceipterror", 0), new XAttribute("resetcount", ResetCount),
                        new XAttribute("date", now.ToString("yyyy-MM-dd HH:mm:ss", Inv)), new XAttribute("receiptcount", ReceiptCount),
                        new XAttribute("cash", Money(Cash)), new XAttribute("uniqueno", UniqueNo), new XAttribute("lastreceipt", LastReceipt),
                        new XAttribute("lastinvoice", LastInvoice), new XAttribute("lastprintout", LastReceipt),
                        Ptu.Select((v, i) => new XElement("ptu", new XAttribute("name", ((char)('A' + i)).ToString()), Money(v))));
                case "drawer":
                    var open = DrawerOpen;
                    DrawerOpen = false;
                    return new XElement("info", new XAttribute("action", "drawer"), new XAttribute("state", open ? "open" : "closed"));
                default: // version
                    return new XElement("info", new XAttribute("action", action ?? ""), new XAttribute("version", Version),
                        new XAttribute("date", now.ToString("yyyy-MM-dd", Inv)));
            }
        }

        private void Command(XElement c, string name, string action)
        {
            switch (name)
            {
                case "receipt":
                case "invoice":
                    Transaction(c, name, action);
                    return;
                case "item":
                    var doc = Current ?? throw new DeviceError(ErrNoTransaction, "no receipt open");
                    var ptu = Index((string)c.Attribute("ptu") ?? (string)c.Attribute("rate"));
                    var quantity = Number(c, "quantity");
                    var price = Number(c, "price");
                    if (quantity <= 0 || price < 0)
                    {
                        throw new DeviceError(ErrBadValue, "quantity or price");
                    }

                    // The printer values the line itself (price x quantity); the total sent is only shown.
                    var value = Math.Round(price * quantity, 2, MidpointRounding.AwayFromZero);
                    doc.Items++;
                    doc.Ptu = ptu;
                    doc.LastValue = value;
                    Add(doc, ptu, value);
                    _note = $"{(string)c.Attribute("name")}: {quantity.ToString(Inv)} x {Money(price)} = {Money(value)} PTU {(char)('A' + ptu)}" +
                            (c.Attribute("total") == null ? "" : $" (total sent {(string)c.Attribute("total")})");
                    foreach (var modifier in c.Elements("discount"))
                    {
                        Discount(modifier, doc);
                    }

                    _note += $", {doc.Kind} total {Money(doc.Total)}";
                    return;
                case "discount":
                    Discount(c, Current?.Items > 0 ? Current : throw new DeviceError(ErrNoTransaction, "no item to discount"));
                    return;
                case "payment":
                    var d = Current ?? throw new DeviceError(ErrNoTransaction, "no receipt open");
                    var paid = Number(c, "value");
                    var cash = string.Equals((string)c.Attribute("type"), "cash", StringComparison.OrdinalIgnoreCase);
                    d.Paid += paid;
                    d.CashPaid += cash ? paid : 0;
                    _note = $"{(string)c.Attribute("type")} {Money(paid)}, paid {Money(d.Paid)} of {Money(d.Total)}";
                    return;
                case "container":
                    if (action == "close")
                    {
                        // The 004 plug-in closes a container return with <container action="close" .../>.
                        Transaction(c, "receipt", action);
                        return;
                    }

                    var deposit = Number(c, c.Attribute("price") != null ? "price" : "value");
                    if (Current != null && (string)c.Attribute("type") != "in")
                    {
                        Current.Containers += deposit;
                    }

                    _note = $"container {(string)c.Attribute("type")} {Money(deposit)} x {(string)c.Attribute("quantity")}";
                    return;
                case "cash":
                    if (action == "read")
                    {
                        _note = $"cash {Money(Cash)}";
                        return;
                    }

                    var into = action == "payin" || action == "in";
                    if (!into && action != "payout" && action != "out")
                    {
                        break;
                    }

                    var sum = Number(c, "value");
                    if (!into && sum > Cash)
                    {
                        throw new DeviceError(ErrNotEnoughCash, $"pay out {Money(sum)}, cash {Money(Cash)}");
                    }

                    Cash += into ? sum : -sum;
                    _note = $"{(into ? "pay in" : "pay out")} {Money(sum)}, cash {Money(Cash)}";
                    return;
                case "report":
                    if ((string)c.Attribute("type") == "daily")
                    {
                        if (InTransaction)
                        {
                            throw new DeviceError(ErrTransactionOpen, "receipt open");
                        }

                        _note = $"daily report {ResetCount + 1}: {ReceiptCount} receipts, PTU {string.Join(" ", Ptu.Select(Money))}";
                        ResetCount++;
                        ReceiptCount = 0;
                        Array.Clear(Ptu, 0, Ptu.Length);
                    }

                    return;
                case "cashier":
                    CashierLogged = action == "login";
                    CashierName = CashierLogged ? (string)c.Attribute("name") ?? "" : "";
                    _note = CashierLogged ? $"cashier {CashierName} logged in" : "cashier logged off";
                    return;
                case "control":
                    DrawerOpen = DrawerOpen || action == "drawer";
                    return;
                case "nonfiscalprintout":
                    _note = string.Join(" / ", c.Elements("line").Select(l => l.Value));
                    return;
                case "error": // <error action="set" value="silent"/>
                    return;
            }

            throw new DeviceError(ErrUnknownCommand, "unknown command");
        }

        private void Transaction(XElement c, string name, string action)
        {
            switch (action)
            {
                case "begin":
                    if (InTransaction)
                    {
                        throw new DeviceError(ErrTransactionOpen, Current.Kind + " open");
                    }

                    Current = new Document(name);
                    _note = name == "invoice" ? $"invoice {(string)c.Attribute("number")} NIP {(string)c.Attribute("nip")}" : null;
                    return;
                case "cancel":
                    _note = Current == null ? "nothing open" : $"{Current.Kind} of {Money(Current.Total)} cancelled";
                    Current = null;
                    return;
                case "close":
                    var d = Current ?? throw new DeviceError(ErrNoTransaction, "no receipt open");
                    var total = c.Attribute("total") == null ? d.Total : Number(c, "total");
                    if (Math.Abs(total - d.Total) >= 0.005m)
                    {
                        throw new DeviceError(ErrTotalMismatch, $"total {Money(total)}, items {Money(d.Total)}");
                    }

                    // Deposits of containers sold with the goods are paid with them and stay in the drawer.
                    var change = Math.Min(d.CashPaid, Math.Max(0, d.Paid - d.Total - d.Containers));
                    Cash += d.CashPaid - change;
                    for (var i = 0; i < Ptu.Length; i++)
                    {
                        Ptu[i] += d.ByPtu[i];
                    }

                    LastReceipt++;
                    LastInvoice += d.Kind == "invoice" ? 1 : 0;
                    ReceiptCount++;
                    Current = null;
                    _note = $"{d.Kind} {LastReceipt}: {d.Items} items, total {Money(d.Total)}, paid {Money(d.Paid)} (cash {Money(d.CashPaid)}), " +
                            $"change {Money(change)}, containers {Money(d.Containers)}, cash {Money(Cash)}";
                    return;
            }

            throw new DeviceError(ErrUnknownCommand, $"{name} action {action}");
        }

        /// <summary>A discount or markup of the last item: value is an amount or "N%" of the item.</summary>
        private void Discount(XElement c, Document d)
        {
            var text = (string)c.Attribute("value") ?? throw new DeviceError(ErrBadValue, "discount value");
            var itemValue = d.LastValue;
            var amount = text.EndsWith("%")
                ? Math.Round(itemValue * decimal.Parse(text.TrimEnd('%'), NumberStyles.Number, Inv) / 100, 2, MidpointRounding.AwayFromZero)
                : decimal.Parse(text, NumberStyles.Number, Inv);
            var markup = (string)c.Attribute("action") == "markup";
            if (!markup && amount > itemValue)
            {
                throw new DeviceError(ErrBadValue, "discount above the item");
            }

            Add(d, d.Ptu, markup ? amount : -amount);
            _note = (_note == null ? "" : _note + ", ") + $"{(markup ? "markup" : "discount")} {Money(amount)}";
        }

        private static void Add(Document d, int ptu, decimal value)
        {
            d.ByPtu[ptu] += value;
            d.Total += value;
        }

        private static int Index(string ptu)
        {
            if (ptu == null || ptu.Length != 1 || ptu[0] < 'A' || ptu[0] > 'E')
            {
                throw new DeviceError(ErrBadValue, $"PTU '{ptu}'");
            }

            return ptu[0] - 'A';
        }

        private static decimal Number(XElement c, string name) =>
            decimal.Parse((string)c.Attribute(name) ?? throw new DeviceError(ErrBadValue, name + " missing"), NumberStyles.Number, Inv);

        private static XAttribute Yes(string name, bool value) => new XAttribute(name, value ? "yes" : "no");

        private static string Money(decimal value) => value.ToString("0.00", Inv);

        private static string Show(XElement e) => e.ToString(SaveOptions.DisableFormatting);

        /// <summary>An open receipt or invoice.</summary>
        public sealed class Document
        {
            public Document(string kind)
            {
                Kind = kind;
            }

            /// <summary>"receipt" or "invoice".</summary>
            public readonly string Kind;
            public int Items;
            /// <summary>Items after their discounts and markups.</summary>
            public decimal Total;
            public readonly decimal[] ByPtu = new decimal[5];
            public decimal Paid, CashPaid;
            /// <summary>Deposits of containers sold (type other than "in"), kept off the fiscal total.</summary>
            public decimal Containers;
            internal int Ptu;
            internal decimal LastValue;
        }

        private sealed class DeviceError : Exception
        {
            public readonly int No;

            public DeviceError(int no, string message) : base(message)
            {
                No = no;
            }
        }
    }
}
