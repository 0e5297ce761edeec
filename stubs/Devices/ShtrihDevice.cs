// A plain stand-in for a Shtrih-protocol fiscal register on TCP (the 001 plug-in's R2 and PosCenter
// models). Link: ENQ is answered by NAK (ready), or by ACK and the last answer again while ReplyPending; a frame 02 LEN CMD [PWD 4 bytes] DATA LRC (LRC = XOR
// of LEN and the bytes after it; CMD is one byte or FF xx; FC, F7 and 6B carry no password) is
// answered by ACK and the answer frame 02 LEN CMD ERROR DATA LRC; a bad LRC is answered by NAK.
// It keeps the state the jobs depend on (shift, receipt, documents, cash in the drawer, drawer,
// tables) and prints one line per command with what it decoded from the bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace FiscalDevices
{
    public sealed class ShtrihDevice : TcpStandIn
    {
        private const byte Stx = 0x02, Enq = 0x05, Ack = 0x06, Nak = 0x15;
        private static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Model numbers of the FC answer (as in the plug-in's EnumPrinterModel) and device names.</summary>
        public static readonly (string Name, byte Model, string DeviceName)[] Models =
        {
            ("ShtrihFr02R", 150, "ФР-02Р"), ("ShtrihFr02IIR", 151, "ФР-02Р II"), ("ShtrihFrR102G", 152, "ФР-Р 102Г"),
            ("ShtrihFr02", 0, "ФР-02"), ("ShtrihFr03PosPrinter", 4, "POS-ФР-03"), ("ShtrihMPosPrinter", 6, "М-POS"),
            ("ShtrihMPosPrinterVar1", 7, "POS-М-03"), ("ShtrihFr500", 9, "ФР-500"), ("ShtrihFr30pos", 12, "ФР-30 POS"),
            ("ShtrihFrKPosPrinter", 13, "ФР-К"), ("ShtrihFrKPos2Printer", 14, "ФР-К II"), ("ShtrihMPos02", 16, "М-POS-02"),
            ("ShtrihMPos02Version12", 19, "М-POS-02"), ("ShtrikhFR5", 20, "ЧМП"), ("ShtrihFrexVersion01", 45, "ПАЙ-ОНЛАЙН")
        };

        public const byte R2Model = 150, PosCenterModel = 6;

        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>
        {
            [0x10] = "short status", [0x11] = "full status", [0x13] = "beep", [0x1A] = "money register", [0x1E] = "write table",
            [0x1F] = "read table", [0x21] = "set time", [0x22] = "set date", [0x23] = "confirm date", [0x25] = "cut",
            [0x26] = "font parameters", [0x28] = "open drawer", [0x29] = "feed", [0x2F] = "print line", [0x40] = "X report",
            [0x41] = "Z report", [0x48] = "end non-fiscal document", [0x50] = "cash in", [0x51] = "cash out", [0x53] = "end document",
            [0x6B] = "error text", [0x88] = "cancel receipt", [0x8C] = "print copy", [0x8D] = "open receipt", [0xB0] = "continue print",
            [0xC2] = "EAN-13", [0xDD] = "load QR", [0xDE] = "print QR", [0xE0] = "open shift", [0xF7] = "capabilities",
            [0xFC] = "device type", [0xFF01] = "FN status", [0xFF08] = "cancel FN document", [0xFF0C] = "free TLV",
            [0xFF35] = "begin correction", [0xFF40] = "shift parameters", [0xFF45] = "close receipt V2", [0xFF46] = "operation V2",
            [0xFF4A] = "correction V2", [0xFF4D] = "TLV", [0xFF61] = "check marking code", [0xFF67] = "add marking code",
            [0xFF69] = "accept marking code", [0xFF76] = "close receipt V3", [0xFF77] = "correction V3", [0xFF7B] = "close receipt V4",
            [0xFF7C] = "correction V4"
        };

        /// <summary>Texts of the errors this stand-in answers with (6B).</summary>
        public static readonly Dictionary<byte, string> ErrorTexts = new Dictionary<byte, string>
        {
            [0x33] = "Некорректные параметры в команде", [0x45] = "Сумма всех типов оплаты меньше итога чека",
            [0x46] = "Не хватает наличности в кассе", [0x4A] = "Открыт чек – операция невозможна", [0x4E] = "Смена превысила 24 часа",
            [0x4F] = "Неверный пароль", [0x50] = "Идет печать результатов выполнения предыдущей команды",
            [0x5D] = "Таблица не определена", [0x73] = "Команда не поддерживается в данном режиме"
        };

        private static readonly string[] CheckTypes = { "sale", "purchase", "sale refund", "purchase refund" };
        // Receipt type of FF46's operation and of a correction's calculation sign (1 income, 2 income
        // refund, 3 expense, 4 expense refund).
        private static readonly int[] OperationTypes = { 0, 0, 2, 1, 3 };

        private readonly List<(byte Error, int Command, int Times)> _errors = new List<(byte, int, int)>();
        private readonly byte[] _qr = new byte[128 * 64];
        private TimeSpan _clock;
        private string _note;
        private string _mark;
        private byte _modeNow = 4, _modeBefore;
        private byte[] _last;
        private bool _resent;

        /// <param name="port">TCP port (0 = a free one, see Port after Start).</param>
        /// <param name="model">Model byte of the FC answer, see Models (R2Model, PosCenterModel).</param>
        /// <param name="deviceName">Device name of the FC answer; null takes the model's name.</param>
        public ShtrihDevice(int port, byte model = R2Model, string deviceName = null) : base(port)
        {
            Model = model;
            DeviceName = deviceName ?? Models.FirstOrDefault(m => m.Model == model).DeviceName ?? "ШТРИХ";
            Serial = (uint)(9900000 + port);
            Tables[(18, 1, 1)] = Pad(Serial.ToString("D10"), 20);
            Tables[(18, 1, 2)] = Pad(Inn.ToString(Inv), 12);
            Tables[(18, 1, 3)] = Pad($"00000001{port:D8}", 20);
            Tables[(18, 1, 5)] = new byte[] { 1 };
        }

        /// <summary>A number, a name of Models, "r2" or "poscenter"; null when it is none of them.</summary>
        public static byte? ParseModel(string text)
        {
            if (byte.TryParse(text, out var number)) return number;
            if (text.Equals("r2", StringComparison.OrdinalIgnoreCase)) return R2Model;
            if (text.Equals("poscenter", StringComparison.OrdinalIgnoreCase)) return PosCenterModel;
            var found = Models.Where(m => m.Name.Equals(text, StringComparison.OrdinalIgnoreCase)).ToList();
            return found.Count == 1 ? found[0].Model : (byte?)null;
        }

        // Settings.
        public readonly byte Model;
        public readonly string DeviceName;
        /// <summary>The plug-in's ShtrihStrategy picks R2MiddleWare for these, PosCenterMiddleWare for the others.</summary>
        public bool IsR2 => Model >= 150 && Model <= 152 || Model == 0 && DeviceName == "РР-04Ф" || Model == 45 && DeviceName == "PAYONLINE-01-ФА";
        /// <summary>Password every command but FC, F7 and 6B must carry (else error 4F).</summary>
        public int Password = 30;
        /// <summary>F7 01 bit field: bit 36 error texts by 6B, bit 50 extended FD answers, bit 54 VAT 22 %.</summary>
        public ulong ModelParameters = 1UL << 36 | 1UL << 54;
        public int PrintAreaDots = 576;
        /// <summary>Character width and height of fonts 1..N (26).</summary>
        public (byte Width, byte Height)[] Fonts = { (12, 24), (24, 45), (12, 24), (8, 14), (9, 17), (12, 24), (10, 20) };
        public readonly uint Serial;
        public long Inn = 7700000001;
        public string FnNumber = "9999078900001234";
        /// <summary>Table, row, field -> raw value (1F answers it, 1E replaces it). (18,1,5) is the taxation systems bit mask.</summary>
        public readonly Dictionary<(int Table, int Row, int Field), byte[]> Tables = new Dictionary<(int, int, int), byte[]>();
        /// <summary>Key-update status byte of the short status: bit 0 needed, bit 1 urgent, bits 2..7 keys updated.</summary>
        public byte KeyUpdate;
        /// <summary>When set, the FF61 result (tag 2106) for every code; else it follows from the code.</summary>
        public byte? MarkResult;
        /// <summary>When set, the last answer counts as unacknowledged: ENQ gets ACK and that answer again, until the client's ACK of it.</summary>
        public bool ReplyPending;

        // State.
        public bool ShiftOpen;
        /// <summary>Mode 3 while the shift is open; receipts and cash moves then fail with 4E.</summary>
        public bool ShiftExpired;
        public int ShiftNumber;
        /// <summary>Through number of all documents (11 answer).</summary>
        public int DocumentNumber;
        /// <summary>Number of the last fiscal document (FF01): shift open/close, receipts, corrections.</summary>
        public int FdNumber;
        public int ReceiptsInShift;
        public int Operator = 30;
        /// <summary>Kopecks in the drawer (register 241).</summary>
        public long Cash;
        /// <summary>Kopecks of cash in / cash out in the shift (registers 242, 243).</summary>
        public long CashIn, CashOut;
        /// <summary>Kopecks of receipts in the shift by type 0 sale, 1 purchase, 2 sale refund, 3 purchase refund (registers 245..248).</summary>
        public long[] ShiftTotals = new long[4];
        /// <summary>Set by 28; the next short status reports it (flag 0x0800), then it is closed.</summary>
        public bool DrawerOpen;
        /// <summary>The open receipt or correction, or null; LastCheck is the last one closed.</summary>
        public Check OpenCheck, LastCheck;
        /// <summary>Everything printed: lines (2F), "[QR] text", "[EAN13] digits", "[CUT]".</summary>
        public readonly List<string> Printed = new List<string>();

        /// <summary>
        /// The next <paramref name="times"/> commands with this code (-1 = any; FF xx as 0xFFxx) answer
        /// <paramref name="error"/> and change nothing (0x50 = busy, the client retries).
        /// </summary>
        public void InjectError(byte error, int command = -1, int times = 1)
        {
            lock (_errors) _errors.Add((error, command, times));
        }

        protected override void Serve(TcpClient client)
        {
            client.ReceiveTimeout = 0; // the plug-in keeps its connection between commands
            var stream = client.GetStream();
            while (true)
            {
                var b = stream.ReadByte();
                if (b < 0) return;
                if (b == Enq)
                {
                    _resent = ReplyPending;
                    if (ReplyPending) stream.Write(_last, 0, _last.Length);
                    else stream.WriteByte(Nak);
                }
                else if (b == Stx)
                {
                    var length = stream.ReadByte();
                    if (length < 0) return;
                    var body = new byte[length + 1];
                    for (var read = 0; read < body.Length;)
                    {
                        var n = stream.Read(body, read, body.Length - read);
                        if (n <= 0) return;
                        read += n;
                    }

                    if (length == 0 || body.Take(length).Aggregate((byte)length, (x, y) => (byte)(x ^ y)) != body[length])
                    {
                        Print($"SHTRIH WARNING bad LRC in {BitConverter.ToString(body)} -> NAK");
                        stream.WriteByte(Nak);
                        continue;
                    }

                    var answer = Answer(body.Take(length).ToArray());
                    var frame = new[] { Ack, Stx, (byte)answer.Length }.Concat(answer).ToList();
                    frame.Add(answer.Aggregate((byte)answer.Length, (x, y) => (byte)(x ^ y)));
                    _last = frame.ToArray();
                    stream.Write(_last, 0, _last.Length);
                }
                else if (b == Ack)
                {
                    if (_resent) ReplyPending = _resent = false;
                }
                else
                {
                    Print($"SHTRIH WARNING stray byte 0x{b:X2}");
                }
            }
        }

        /// <summary>Answers one frame's data (CMD [PWD] DATA) with CMD ERROR DATA; public so that a test can drive it without TCP.</summary>
        public byte[] Answer(byte[] frame)
        {
            var code = frame[0] == 0xFF && frame.Length > 1 ? 0xFF00 | frame[1] : frame[0];
            var head = code > 0xFF ? 2 : 1;
            var withPassword = code != 0xFC && code != 0xF7 && code != 0x6B;
            var data = frame.Skip(head + (withPassword ? 4 : 0)).ToArray();
            _note = null;
            string text = null;
            byte error = 0;
            byte[] payload;
            try
            {
                byte[] Go(string decoded)
                {
                    text = decoded;
                    lock (_errors)
                    {
                        var i = _errors.FindIndex(e => e.Command < 0 || e.Command == code);
                        if (i >= 0)
                        {
                            var e = _errors[i];
                            _errors.RemoveAt(i);
                            if (e.Times > 1) _errors.Insert(i, (e.Error, e.Command, e.Times - 1));
                            throw new DeviceError(e.Error);
                        }
                    }

                    if (frame.Length < head + (withPassword ? 4 : 0)) throw new DeviceError(0x33);
                    if (withPassword && BitConverter.ToInt32(frame, head) != Password) throw new DeviceError(0x4F);
                    return new byte[0];
                }

                payload = Handle(code, data, Go);
            }
            catch (Exception e) when (e is DeviceError || e is IndexOutOfRangeException || e is ArgumentException)
            {
                error = e is DeviceError d ? d.Code : (byte)0x33;
                payload = new byte[0];
            }

            var mode = ModeByte();
            if (mode != _modeNow)
            {
                _modeBefore = _modeNow;
                _modeNow = mode;
            }

            var name = Names.TryGetValue(code, out var n) ? n : "not known, acknowledged";
            var result = error == 0 ? "ok" : $"error 0x{error:X2} {(ErrorTexts.TryGetValue(error, out var t) ? t : "")}";
            Print($"SHTRIH {code:X2} {name}{(string.IsNullOrEmpty(text) ? "" : ": " + text)} -> {result}{(_note == null ? "" : " | " + _note)}");
            return frame.Take(head).Concat(new[] { error }).Concat(payload).ToArray();
        }

        private byte[] Handle(int code, byte[] d, Func<string, byte[]> go)
        {
            var now = DateTime.Now + _clock;
            var ok = new byte[0];
            switch (code)
            {
                case 0xFC:
                    go($"model {Model} {DeviceName} ({(IsR2 ? "R2" : "PosCenter")})");
                    return new byte[] { 0, 0, 1, 13, Model, 0 }.Concat(Cp1251.GetBytes(DeviceName)).ToArray();
                case 0xF7:
                    go($"request {d[0]}");
                    if (d[0] != 1) throw new DeviceError(0x33);
                    return BitConverter.GetBytes(ModelParameters).Concat(new byte[] { 48, 24, 1, 12, 16, 20, 20, 0, 0, 0, 0, 30, 0, 0, 0, 0, 0, 255, 0 }).ToArray();
                case 0x6B:
                    go($"0x{d[0]:X2}");
                    return Cp1251.GetBytes(ErrorTexts.TryGetValue(d[0], out var t) ? t : $"Ошибка 0x{d[0]:X2}");
                case 0x10:
                    go(null);
                    var drawer = DrawerOpen;
                    DrawerOpen = false;
                    var ops = OpenCheck?.Items.Count ?? 0;
                    return new[] { (byte)Operator }.Concat(Flags(drawer)).Concat(new byte[]
                        { ModeByte(), 0, (byte)ops, 150, 200, 0, 0, (byte)(ops >> 8), 30, _modeBefore, KeyUpdate, 0 }).ToArray();
                case 0x11:
                    go(null);
                    var full = new List<byte> { (byte)Operator, (byte)'1', (byte)'2', 100, 0, 15, 6, 24, 1 };
                    full.AddRange(BitConverter.GetBytes((ushort)DocumentNumber));
                    full.AddRange(Flags(DrawerOpen));
                    full.AddRange(new byte[] { ModeByte(), 0, 0, (byte)'1', (byte)'0', 100, 0, 15, 6, 24 });
                    full.AddRange(new[] { (byte)now.Day, (byte)now.Month, (byte)(now.Year % 100), (byte)now.Hour, (byte)now.Minute, (byte)now.Second });
                    full.AddRange(BitConverter.GetBytes(Serial));
                    full.Add(1);
                    full.AddRange(BitConverter.GetBytes((ushort)(ShiftOpen ? ShiftNumber - 1 : ShiftNumber)));
                    full.AddRange(new byte[] { 1, 3, 0, 0 });
                    full.AddRange(BitConverter.GetBytes(Inn).Take(6));
                    return full.ToArray();
                case 0xFF01:
                    go(null);
                    var fn = new List<byte> { 3, (byte)(OpenCheck == null ? 0 : OpenCheck.Correction ? 0x14 : 0x04), (byte)(OpenCheck?.Items.Count > 0 ? 1 : 0), (byte)(ShiftOpen ? 1 : 0), 0 };
                    fn.AddRange(new[] { (byte)now.Day, (byte)now.Month, (byte)(now.Year % 100), (byte)now.Hour, (byte)now.Minute });
                    fn.AddRange(Encoding.ASCII.GetBytes(FnNumber.PadRight(16).Substring(0, 16)));
                    fn.AddRange(BitConverter.GetBytes((uint)FdNumber));
                    return fn.ToArray();
                case 0xFF40:
                    go(null);
                    return new[] { (byte)(ShiftOpen ? 1 : 0) }.Concat(BitConverter.GetBytes((ushort)ShiftNumber)).Concat(BitConverter.GetBytes((ushort)ReceiptsInShift)).ToArray();
                case 0x26:
                    go($"font {d[0]}");
                    if (d[0] < 1 || d[0] > Fonts.Length) throw new DeviceError(0x33);
                    var f = Fonts[d[0] - 1];
                    _note = $"{PrintAreaDots / f.Width} characters a line";
                    return BitConverter.GetBytes((ushort)PrintAreaDots).Concat(new[] { f.Width, f.Height, (byte)Fonts.Length }).ToArray();
                case 0x1A:
                    go($"register {d[0]}");
                    var value = d[0] == 241 ? Cash : d[0] == 242 ? CashIn : d[0] == 243 ? CashOut : d[0] >= 245 && d[0] <= 248 ? ShiftTotals[d[0] - 245] : 0;
                    _note = Money(value);
                    return new[] { (byte)Operator }.Concat(BitConverter.GetBytes(value).Take(6)).ToArray();
                case 0x1F:
                case 0x1E:
                    var key = ((int)d[0], d[1] | d[2] << 8, (int)d[3]);
                    var written = d.Skip(4).ToArray();
                    go($"table {key.Item1} row {key.Item2} field {key.Item3}{(code == 0x1E ? " = " + Value(written) : "")}");
                    if (code == 0x1E)
                    {
                        Tables[key] = written;
                        return ok;
                    }

                    if (!Tables.TryGetValue(key, out var stored)) throw new DeviceError(0x5D);
                    _note = Value(stored);
                    return stored;
                case 0x2F:
                    var line = Cp1251.GetString(d, 2, d.Length - 2);
                    go($"font {d[1]} flags 0x{d[0]:X2} \"{line}\"");
                    Printed.Add(line);
                    return ok;
                case 0xDD:
                    go($"block {d[1]}: {d.Length - 2} bytes");
                    Array.Copy(d, 2, _qr, d[1] * 64, d.Length - 2);
                    return ok;
                case 0xDE:
                    var qr = Cp1251.GetString(_qr, 0, d[1] | d[2] << 8);
                    go($"type {d[0]} size {d[6]} correction {d[8]} align {d[9]} \"{qr}\"");
                    Printed.Add("[QR] " + qr);
                    return ok;
                case 0xC2:
                    var ean = d.Take(5).Aggregate(0L, (x, y) => x << 8 | y).ToString("D12");
                    go(ean);
                    Printed.Add("[EAN13] " + ean);
                    return ok;
                case 0x25:
                    go($"type {d[0]}");
                    Printed.Add("[CUT]");
                    return ok;
                case 0x29: return go($"flags 0x{d[0]:X2}, {d[1]} lines");
                case 0x21:
                case 0x22:
                case 0x23:
                    go(code == 0x21 ? $"{d[0]:D2}:{d[1]:D2}:{d[2]:D2}" : $"{d[0]:D2}.{d[1]:D2}.{d[2]:D2}");
                    var set = code == 0x21 ? now.Date + new TimeSpan(d[0], d[1], d[2]) : new DateTime(2000 + d[2], d[1], d[0]) + now.TimeOfDay;
                    _clock += set - now;
                    return ok;
                case 0x28:
                    go($"drawer {d[0]}");
                    DrawerOpen = true;
                    return ok;
                case 0xE0:
                    go(null);
                    Need(!ShiftOpen && OpenCheck == null);
                    ShiftOpen = true;
                    ShiftExpired = false;
                    ShiftNumber++;
                    ReceiptsInShift = 0;
                    CashIn = CashOut = 0;
                    ShiftTotals = new long[4];
                    Fiscal($"shift {ShiftNumber} opened");
                    return ok;
                case 0x40:
                    go(null);
                    DocumentNumber++;
                    _note = $"shift {ShiftNumber}, receipts {ReceiptsInShift}, sales {Money(ShiftTotals[0])}, drawer {Money(Cash)}";
                    return ok;
                case 0x41:
                    go(null);
                    Need(ShiftOpen && OpenCheck == null);
                    ShiftOpen = ShiftExpired = false;
                    Fiscal($"shift {ShiftNumber} closed, receipts {ReceiptsInShift}, sales {Money(ShiftTotals[0])}, drawer {Money(Cash)}");
                    return ok;
                case 0x50:
                case 0x51:
                    var sum = Amount(d, 0, 5);
                    go(Money(sum));
                    Open();
                    if (code == 0x51 && sum > Cash) throw new DeviceError(0x46);
                    Cash += code == 0x50 ? sum : -sum;
                    if (code == 0x50) CashIn += sum;
                    else CashOut += sum;
                    DocumentNumber++;
                    _note = $"drawer {Money(Cash)}";
                    return ok;
                case 0x8D:
                case 0xFF35:
                    var type = code == 0xFF35 ? 0x80 : d[0];
                    go(type >= 0x80 ? $"correction, type 0x{type:X2}" : CheckTypes[type & 3]);
                    Open();
                    OpenCheck = new Check(type & 3, type >= 0x80);
                    return ok;
                case 0xFF46:
                    var op = d[0];
                    var quantity = Amount(d, 1, 6);
                    var price = Amount(d, 7, 5);
                    var item = Cp1251.GetString(d, 26, d.Length - 26);
                    var total = (long)Math.Round(quantity * (decimal)price / 1000000m, MidpointRounding.AwayFromZero);
                    go($"{(op >= 1 && op <= 4 ? new[] { "income", "income refund", "expense", "expense refund" }[op - 1] : op.ToString())} \"{item}\" " +
                       $"{(quantity / 1000000m).ToString("0.000###", Inv)} x {Money(price)} = {Money(total)}, tax 0x{d[22]:X2}, department {d[23]}, method {d[24]}, subject {d[25]}");
                    if (OpenCheck == null)
                    {
                        Open();
                        OpenCheck = new Check(OperationTypes[op % 5], false);
                    }

                    OpenCheck.Items.Add(item);
                    OpenCheck.Total += total;
                    _note = $"{CheckTypes[OpenCheck.Type]} receipt {Money(OpenCheck.Total)}";
                    return ok;
                case 0xFF4D:
                case 0xFF0C:
                    var tag = d[0] | d[1] << 8;
                    var tlv = Value(d.Skip(4).Take(d[2] | d[3] << 8).ToArray());
                    go($"tag {tag} = {tlv}");
                    OpenCheck?.Tlvs.Add($"{tag}={tlv}");
                    return ok;
                case 0xFF67:
                    var mark = Cp1251.GetString(d, 1, d[0]);
                    go($"\"{Show(mark)}\"{(d.Length > d[0] + 1 ? " with OSU" : "")}");
                    OpenCheck?.Marks.Add(mark);
                    return ok;
                case 0xFF61:
                    _mark = Cp1251.GetString(d, 4, d[2]);
                    go($"planned status {d[0]}, mode {d[1]}, \"{Show(_mark)}\"");
                    var (local, reason, kind) = _mark.Length <= 14 ? (0, 1, 1) : _mark.IndexOf('\u001d') >= 0 ? (3, 0, 4) : (0, 3, 3);
                    var verdict = MarkResult ?? (byte)(local == 3 ? 0x0F : 0x00);
                    _note = $"local status {local}, type {kind}, 2106 = 0x{verdict:X2}";
                    return new byte[] { (byte)local, (byte)reason, (byte)kind, 12, 0, verdict, 0x3A, 0x08, 1, 0, verdict, 0x3D, 0x08, 1, 0, (byte)(verdict == 0x0F ? 1 : 2) };
                case 0xFF69:
                    go($"{(d[0] == 1 ? "accept" : "reject")} \"{Show(_mark ?? "")}\"");
                    return new[] { MarkResult ?? (byte)(_mark?.IndexOf('\u001d') >= 0 ? 0x0F : 0x00) };
                case 0xFF45:
                case 0xFF76:
                case 0xFF7B:
                    var paid = Enumerable.Range(0, 16).Select(i => Amount(d, i * 5, 5)).ToArray();
                    var taxAt = code == 0xFF45 ? 111 : code == 0xFF76 ? 131 : 141;
                    go(string.Join(", ", paid.Select((p, i) => p == 0 ? null : $"payment {i + 1} {Money(p)}").Where(p => p != null)) +
                       $", rounding {Money(d[80])}, taxation {d[taxAt]}");
                    Need(OpenCheck != null && !OpenCheck.Correction);
                    var c = OpenCheck;
                    var due = c.Total - d[80];
                    if (paid.Sum() < due) throw new DeviceError(0x45);
                    var change = paid.Sum() - due;
                    if (change > paid[0]) throw new DeviceError(0x33);
                    var cash = c.Type == 0 || c.Type == 3 ? paid[0] - change : change - paid[0];
                    if (Cash + cash < 0) throw new DeviceError(0x46);
                    Cash += cash;
                    ShiftTotals[c.Type] += due;
                    c.Paid = paid;
                    c.Total = due;
                    ReceiptsInShift++;
                    LastCheck = c;
                    OpenCheck = null;
                    Fiscal($"{CheckTypes[c.Type]} receipt {Money(due)}, change {Money(change)}, drawer {Money(Cash)}");
                    return ok;
                case 0xFF4A:
                case 0xFF77:
                case 0xFF7C:
                    var sums = Enumerable.Range(0, 18).Select(i => 2 + i * 5 + 5 <= d.Length ? Amount(d, 2 + i * 5, 5) : 0).ToArray();
                    var taxation = code == 0xFF4A && d.Length == 83 ? d[62] : d[d.Length - 1];
                    go($"type {d[0]}, sign {d[1]}, total {Money(sums[0])}, cash {Money(sums[1])}, card {Money(sums[2])}, " +
                       $"prepaid {Money(sums[3])}, credit {Money(sums[4])}, other {Money(sums[5])}, VAT {string.Join("/", sums.Skip(6).Take(6).Select(Money))}, taxation {taxation}");
                    if (OpenCheck == null || !OpenCheck.Correction) Open();
                    var moved = d[1] == 1 || d[1] == 4 ? sums[1] : -sums[1];
                    if (Cash + moved < 0) throw new DeviceError(0x46);
                    Cash += moved;
                    LastCheck = OpenCheck ?? new Check(OperationTypes[d[1] % 5], true);
                    LastCheck.Total = sums[0];
                    LastCheck.Paid = sums.Skip(1).Take(5).ToArray();
                    OpenCheck = null;
                    ReceiptsInShift++;
                    Fiscal($"correction {Money(sums[0])}, drawer {Money(Cash)}");
                    return ok;
                case 0x88:
                case 0xFF08:
                    go(null);
                    _note = OpenCheck == null ? "nothing to cancel" : $"{CheckTypes[OpenCheck.Type]} {(OpenCheck.Correction ? "correction" : "receipt")} cancelled";
                    OpenCheck = null;
                    return ok;
                case 0x48:
                case 0x53:
                    go(null);
                    DocumentNumber++;
                    return ok;
                default:
                    return go(d.Length == 0 ? null : BitConverter.ToString(d));
            }
        }

        /// <summary>Receipts and cash moves need an open shift not expired, and no receipt open.</summary>
        private void Open()
        {
            Need(ShiftOpen && OpenCheck == null);
            if (ShiftExpired) throw new DeviceError(0x4E);
        }

        private void Need(bool condition)
        {
            if (!condition) throw new DeviceError(OpenCheck != null ? (byte)0x4A : (byte)0x73);
        }

        private void Fiscal(string note)
        {
            FdNumber++;
            DocumentNumber++;
            _note = $"{note}, FD {FdNumber}";
        }

        private byte ModeByte() =>
            OpenCheck != null ? (byte)(0x08 | OpenCheck.Type << 4) : !ShiftOpen ? (byte)4 : ShiftExpired ? (byte)3 : (byte)2;

        private static byte[] Flags(bool drawer) => BitConverter.GetBytes((ushort)(0x0082 | (drawer ? 0x0800 : 0)));

        private static long Amount(byte[] d, int at, int length)
        {
            long value = 0;
            for (var i = length - 1; i >= 0; i--) value = value << 8 | d[at + i];
            return value;
        }

        private static string Money(long kopecks) => (kopecks / 100m).ToString("0.00", Inv);

        private static string Show(string mark) => mark.Replace("\u001d", "{GS}");

        private static byte[] Pad(string text, int length) => Cp1251.GetBytes(text.PadRight(length, '\0'));

        /// <summary>A table or TLV value: text when printable (trailing zeros dropped), a little-endian number when up to 8 bytes.</summary>
        private static string Value(byte[] v)
        {
            var text = v.Reverse().SkipWhile(b => b == 0).Reverse().ToArray();
            var number = v.Length <= 8 ? Amount(v, 0, v.Length).ToString(Inv) : null;
            if (text.Length == 0 || text.Any(b => b < 0x20)) return number ?? BitConverter.ToString(v);
            var s = $"\"{Show(Cp1251.GetString(text))}\"";
            return v.Length <= 4 ? $"{s}/{number}" : s;
        }

        /// <summary>A receipt or correction: type 0 sale, 1 purchase, 2 sale refund, 3 purchase refund; sums in kopecks.</summary>
        public sealed class Check
        {
            public Check(int type, bool correction)
            {
                Type = type;
                Correction = correction;
            }

            public readonly int Type;
            public readonly bool Correction;
            public long Total;
            /// <summary>Payments 1..16 of the close command (1 = cash); for a correction cash, card, prepaid, credit, other.</summary>
            public long[] Paid = new long[0];
            public readonly List<string> Items = new List<string>();
            /// <summary>"tag=value" in the order received.</summary>
            public readonly List<string> Tlvs = new List<string>();
            public readonly List<string> Marks = new List<string>();
        }

        private sealed class DeviceError : Exception
        {
            public readonly byte Code;

            public DeviceError(byte code) : base($"error 0x{code:X2}")
            {
                Code = code;
            }
        }
    }
}
