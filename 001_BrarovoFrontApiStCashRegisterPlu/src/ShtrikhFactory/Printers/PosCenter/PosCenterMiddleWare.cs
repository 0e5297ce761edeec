/*
 * Drives a cash register device through a byte-level command protocol. Each public method packs
 * its arguments into a payload and wraps it with ShtrihHelper.CreateCommand together with the
 * stored password. It sends the result through the ILLevel transport and passes the raw reply to
 * ShtrihHelper.ProcessResponse before anything reads it. Query methods then strip leading reply
 * bytes and decode the rest themselves, or hand the reply to a response type. All shared state is
 * read-only and set once in the constructor. Some operations span several device commands, such as
 * a date set followed by its confirmation, or QR data uploaded in chunks before the print command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.PosCenter
{
#pragma warning disable SA1402 // порядок элементов в файле соответствует legacy-порядку исходника
    /// <summary>
    /// Every method runs a single request/reply exchange, or a fixed sequence of them, and keeps no
    /// state between calls. A failed exchange surfaces only through whatever
    /// ShtrihHelper.ProcessResponse does with the reply; no method catches or retries.
    /// </summary>
    internal sealed class PosCenterMiddleWare : IShtrihPrinter
    {
        /// <summary>
        /// Transport that sends each built command and returns the raw reply bytes; every method
        /// uses it.
        /// </summary>
        private readonly ILLevel _llevel;
        /// <summary>
        /// When true, methods write extra log lines, and the flag is also handed to CreateCommand
        /// and ProcessResponse.
        /// </summary>
        private readonly bool _trace;
        /// <summary>
        /// Passed to CreateCommand for every command except GetDeviceType, which passes null
        /// instead.
        /// </summary>
        private readonly int _password;
        private readonly byte _deviceModel;
        /// <summary>
        /// Never null after construction, so CloseCorrection and CloseCheque read IsLoaded and
        /// SupportsVat22 without checks.
        /// </summary>
        private readonly DeviceCapabilities _capabilities;

        /// <summary>
        /// Maps the caller's tax index 1..10 to the byte OperationV2 sends. Indexes 1..6 become 1,
        /// 2, 4, 8, 16, 32, and 7..10 become 128 plus 1, 2, 4, 8, so tax 3 sends 4 and tax 9 sends
        /// 132. The expression body builds a new dictionary on each access, and an index outside
        /// 1..10 throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<int, byte> TaxMap => new Dictionary<int, byte>
        {
            { 1, 1 },
            { 2, 2 },
            { 3, 4 },
            { 4, 8 },
            { 5, 16 },
            { 6, 32 },
            { 7, 129 },
            { 8, 130 },
            { 9, 132 },
            { 10, 136 },
        };

        public PosCenterMiddleWare(ILLevel llevel, int password, byte deviceModel, bool trace, DeviceCapabilities capabilities = null)
        {
            _llevel = llevel;
            _password = password;
            _trace = trace;
            _deviceModel = deviceModel;
            // A null capabilities argument falls back to DeviceCapabilities.Unknown, which keeps
            // _capabilities non-null for the close methods.
            _capabilities = capabilities ?? DeviceCapabilities.Unknown;
        }


        /// <summary>
        /// Writes one table field. The payload is table, row as two bytes low-first, field, then
        /// the encoded value.
        /// </summary>
        public void WriteTable(byte table, ushort rowNumber, byte field, object value)
        {
            if (_trace)
                PluginContext.Log.Info($"1Eh WriteTable :: Таблица = {table}, Ряд = {rowNumber}, Поле = {field}, Значение = {value}");

            // The row goes out low byte first, so row 300 (0x012C) is sent as 2C 01.
            var buffer = new List<byte> { table, (byte)(rowNumber & 0xFF), (byte)(rowNumber >> 8), field };
            // A byte adds 1 byte; short, int and long add 2, 4 and 8 bytes in BitConverter's
            // platform byte order. Any other type, including null or ushort, adds no value bytes
            // and the command is still sent.
            switch (value)
            {
                case byte b: buffer.Add(b); break;
                case short s: buffer.AddRange(BitConverter.GetBytes(s)); break;
                case int i: buffer.AddRange(BitConverter.GetBytes(i)); break;
                case long l: buffer.AddRange(BitConverter.GetBytes(l)); break;
                // Strings are converted to Cp1251 and end with a zero byte.
                case string str: buffer.AddRange(str.ConvertToCp1251()); buffer.Add(0); break;
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.WriteTable, _password, buffer.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.WriteTable, _trace);
        }

        /// <summary>
        /// Reads a table field as text, using the same four-byte address layout as WriteTable.
        /// </summary>
        public string ReadTableAsString(byte table, ushort rowNumber, byte field)
        {
            var param = new byte[] { table, (byte)(rowNumber & 0xFF), (byte)(rowNumber >> 8), field };
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.ReadTable, _password, param, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.ReadTable, _trace);

            var data = response.ToList();
            // The first two reply bytes come ahead of the field value and are dropped.
            data.RemoveRange(0, 2);
            // Every zero byte is removed, not only trailing padding, before decoding with
            // Extensions.DeviceEncoding.
            data.RemoveAll(x => x == 0);
            return Extensions.DeviceEncoding.GetString(data.ToArray());
        }

        /// <summary>
        /// Reads a table field as a number and picks the width from how many value bytes follow the
        /// two-byte reply header.
        /// </summary>
        public int ReadTableAsInteger(byte table, ushort rowNumber, byte field)
        {
            var param = new[] { table, (byte)(rowNumber & 0xFF), (byte)(rowNumber >> 8), field };
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.ReadTable, _password, param, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.ReadTable, _trace);

            var data = response.ToList();
            // Guards the two-byte strip below, so a reply shorter than the header fails with a
            // clear message.
            if (data.Count < 2)
                throw new InvalidOperationException("Получено недостаточно данных от команды");

            data.RemoveRange(0, 2);
            // The value width decides the decoding: 1 byte is unsigned, 2 bytes are a signed Int16
            // (FF FF gives -1), and 4 bytes are Int32. Any other count, including 0 or 8, throws.
            switch (data.Count)
            {
                case 1: return data[0];
                case 2: return BitConverter.ToInt16(data.ToArray(), 0);
                case 4: return BitConverter.ToInt32(data.ToArray(), 0);
                default:
                    throw new InvalidOperationException($"Неожиданная длина данных ({data.Count}) при преобразовании в integer");
            }
        }

        /// <summary>
        /// Feeds the given number of lines. The payload is the flags byte followed by the line
        /// count.
        /// </summary>
        public void PaperScroll(byte scrollLen, EnumPrinterFlags flags)
        {
            PluginContext.Log.Info($"PaperScroll :: запущен. Прокрутить {scrollLen} строк");
            // The flags go first, converted by ShtrihHelper.ToByte, then the line count.
            var command = new List<byte> { ShtrihHelper.ToByte(flags), scrollLen };
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.PaperScroll, _password, command.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PaperScroll, _trace);
            PluginContext.Log.Info("Print :: завершен");
        }

        /// <summary>
        /// Prints one line in the given font. The payload is the flags byte, the font number, then
        /// the Cp1251 text.
        /// </summary>
        public void Print(byte fontSize, EnumPrinterFlags flags, string input)
        {
            // The trace line shows at most the first 50 characters, followed by "...".
            if (_trace)
                PluginContext.Log.Info($"2Fh Print :: Шрифт = {fontSize}, Флаги = {flags}, Текст = \"{(input?.Length > 50 ? input.Substring(0, 50) + "..." : input)}\"");

            PluginContext.Log.Info("Print :: запущен");
            var command = new List<byte> { ShtrihHelper.ToByte(flags), fontSize };
            // A null or empty string is replaced with one space, so the command always carries at
            // least one text byte.
            if (string.IsNullOrEmpty(input))
                input = " ";

            command.AddRange(input.ConvertToCp1251());
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.PrintBySpecificFont, _password, command.ToArray(), true));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintBySpecificFont, _trace);
            PluginContext.Log.Info("Print :: завершен");
        }

        /// <summary>
        /// Prints an EAN-13 barcode from a numeric string of up to 12 digits, sent as a 5-byte
        /// big-endian number.
        /// </summary>
        public void PrintEan13(string input)
        {
            // Throws on non-numeric or negative text before any command is built.
            var value = Convert.ToUInt64(input);
            // The 12-digit maximum 999999999999 is below 2^40 (1099511627776), so it always fits
            // in the five bytes built next.
            if (value > 999999999999)
                throw new Exception("Значение EAN больше допустимого");

            // Most significant byte first. For example, 4294967296 (2^32) is sent as 01 00 00 00
            // 00.
            var command = new byte[5];
            command[0] = (byte)((value >> 32) & 0xFF);
            command[1] = (byte)((value >> 24) & 0xFF);
            command[2] = (byte)((value >> 16) & 0xFF);
            command[3] = (byte)((value >> 8) & 0xFF);
            command[4] = (byte)(value & 0xFF);
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.PrintEan13, _password, command, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintEan13, _trace);
        }

        public void EndDocument()
        {
            var response = this._llevel.Execute(
                ShtrihHelper.CreateCommand(EnumGlobalCommand.EndDocument, this._password, new byte[] { 0x01 }, this._trace));
            ShtrihHelper.ProcessResponse(this._llevel, response, EnumGlobalCommand.EndDocument, this._trace);
        }

        public void CutPaper()
        {
            var response = this._llevel.Execute(
                ShtrihHelper.CreateCommand(EnumGlobalCommand.CutPaper, this._password, new byte[] { 0x01 }, this._trace));
            ShtrihHelper.ProcessResponse(this._llevel, response, EnumGlobalCommand.CutPaper, this._trace);
        }

        /// <summary>
        /// Uploads the QR payload in 64-byte chunks with LoadQrCode, then sends PrintQrCode with
        /// the total length and print options. The chunks are numbered from 0 by the part counter.
        /// </summary>
        public void PrintQr(string input, byte size, byte correction, byte align, EnumPrinterFlags flags)
        {
            PluginContext.Log.Info("PrintQr :: запущен");
            var bytesQrCode = input.ConvertToCp1251();
            // A Cp1251 length above 70891 bytes is rejected before splitting.
            if (bytesQrCode.Length > 70891)
                throw new Exception("Длина данных в QR коде не может быть больше 70891");

            var chunks = ShtrihHelper.Split(bytesQrCode, 64);
            byte part = 0;
            // 128 chunks of 64 bytes is 8192 bytes, so any input longer than 8192 bytes is
            // rejected here even though it is under the 70891 limit.
            if (chunks.Count > 128)
                throw new Exception("Количество передаваемых пакетов для QR кода > 128");

            // загрузка данных
            foreach (byte[] chunk in chunks)
            {
                // Each chunk is sent as 0x00, then the chunk index, then 64 data bytes. A 200-byte
                // payload goes out as parts 0..3, and the last holds 8 data bytes plus 56 zero
                // bytes.
                var command = new List<byte> { 0x00, part };
                command.AddRange(chunk);
                // дополняем нулями до длины 64, т.к.
                // если кол-во байт < 64, то неясно, вывалился это последний кусок строки или нет
                if (chunk.Length < 64)
                    command.AddRange(new byte[64 - chunk.Length]);

                var response = this._llevel.Execute(ShtrihHelper.CreateCommand(
                    EnumGlobalCommand.LoadQrCode, this._password, command.ToArray(), this._trace));
                ShtrihHelper.ProcessResponse(this._llevel, response, EnumGlobalCommand.LoadQrCode, this._trace);
                // The index increases by one per chunk and stays within 0..127 because of the
                // count check.
                part++;
            }

            // печатаем
            var commandP = new List<byte> { 0x03 }; // QR-код
            // The real, unpadded data length is sent as a two-byte UInt16, so 200 bytes gives C8
            // 00 on a little-endian platform. The chunk limit keeps it far below the UInt16
            // overflow.
            commandP.AddRange(BitConverter.GetBytes(Convert.ToUInt16(bytesQrCode.Length)));
            commandP.Add(0x00);
            commandP.Add(0x00);
            commandP.Add(0x00);
            commandP.Add(size);
            commandP.Add(0x00);
            // уровень коррекции
            if (correction > 3)
                throw new Exception("Неверное значение коррекции");

            // The correction level is checked against 0..3 only after every chunk has been
            // uploaded, so a bad level fails after the data has already reached the device.
            commandP.Add(correction);
            commandP.Add(align);
            var responseP = this._llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.PrintQrCode, this._password, commandP.ToArray(), this._trace));
            ShtrihHelper.ProcessResponse(this._llevel, responseP, EnumGlobalCommand.PrintQrCode, this._trace);
            PluginContext.Log.Info("PrintQr :: завершен");
        }

        /// <summary>
        /// Sets the device date with SetDate, then sends the same three bytes again with
        /// ConfirmDate. Both replies go through ProcessResponse, and the confirmation runs only if
        /// the first step did not throw.
        /// </summary>
        public void SetDate(DateTime dt)
        {
            if (_trace)
                PluginContext.Log.Info($"22h SetDate :: Дата = {dt:dd.MM.yyyy}");

            PluginContext.Log.Info("SetDate :: запущен");
            // Day, month and two-digit year, so 05.03.2024 is sent as 5, 3, 24.
            var bytes = new[] { (byte)dt.Day, (byte)dt.Month, (byte)(dt.Year % 100) };
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.SetDate, _password, bytes, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.SetDate, _trace);

            // команда подтверждения
            response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.ConfirmDate, _password, bytes, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.ConfirmDate, _trace);
            PluginContext.Log.Info("SetDate :: завершен");
        }

        public void CancelCheque()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.CancelCheque, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.CancelCheque, _trace);
        }

        public void SetTime(DateTime dt)
        {
            if (_trace)
                PluginContext.Log.Info($"21h SetTime :: Время = {dt:HH:mm:ss}");

            // Hour, minute and second, each one byte. Unlike SetDate, no confirmation command
            // follows.
            var bytes = new[] { (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second };
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.SetTime, _password, bytes, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.SetTime, _trace);
        }

        /// <summary>
        /// Registers a cash deposit. The amount goes through ShtrihHelper.ConvertDecimalToFiveBytes
        /// as the whole payload.
        /// </summary>
        public void CashIncome(decimal taskSum)
        {
            if (_trace)
                PluginContext.Log.Info($"50h CashIncome :: Сумма внесения = {taskSum} р.");

            var bytes = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.CashIncome, _password, ShtrihHelper.ConvertDecimalToFiveBytes(taskSum), _trace));
            ShtrihHelper.ProcessResponse(_llevel, bytes, EnumGlobalCommand.CashIncome, _trace);
        }

        /// <summary>
        /// Cash payout, built the same way as CashIncome but with the CashOutcome command.
        /// </summary>
        public void CashOutcome(decimal taskSum)
        {
            if (_trace)
                PluginContext.Log.Info($"51h CashOutcome :: Сумма выплаты = {taskSum} р.");

            var bytes = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.CashOutcome, _password, ShtrihHelper.ConvertDecimalToFiveBytes(taskSum), _trace));
            ShtrihHelper.ProcessResponse(_llevel, bytes, EnumGlobalCommand.CashOutcome, _trace);
        }

        public void OpenDrawer(int drawNo)
        {
            // The drawer number is cast to byte, so only its low eight bits are sent; 257 becomes
            // 1.
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.OpenDrawer, _password, new[] { (byte)drawNo }, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.OpenDrawer, _trace);
        }


        /// <summary>
        /// Reads one money register. Its value is decoded from the reply bytes after the first
        /// three and divided by 100.
        /// </summary>
        public decimal GetMoneyRegistrer(byte registry)
        {
            if (_trace)
                PluginContext.Log.Info($"1Ah GetMoneyRegister :: Номер регистра = {registry}");

            var command = new List<byte> { registry };
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.GetMoneyRegister, _password, command.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetMoneyRegister, _trace);
            var res = response.ToList();
            // The first three reply bytes come ahead of the value and are skipped.
            res.RemoveRange(0, 3);
            // Two zero bytes are appended so at least eight bytes are available for ToUInt64. The
            // value is read little-endian, so six value bytes 39 30 00 00 00 00 give 12345,
            // returned as 123.45.
            res.AddRange(new byte[2]);
            // http://shtrih-m.ru/support/58/92/file_414.php#p163
            return (decimal)(BitConverter.ToUInt64(res.ToArray(), 0)) / 100;
        }

        /**
         * Команда FF67 добавляет в буфер Кода Маркировки значение Кода Маркировки нового товара.
         */
        public void AddMarkingCode(string markingCode, bool osuExist = false)
        {
            if (_trace)
                PluginContext.Log.Info($"FF67h AddMarkingCode :: Длина КМ = {markingCode?.Length ?? 0}, Код маркировки = \"{(markingCode?.Length > 30 ? markingCode.Substring(0, 30) + "..." : markingCode)}\" Признак ОСУ = {osuExist}");

            // The code is sent as a one-byte length (the string length cast to byte) followed by
            // its Cp1251 bytes. A null code throws here, even though the trace line above
            // tolerates null.
            var command = new List<byte> { (byte)markingCode.Length };
            command.AddRange(markingCode.ConvertToCp1251());
            // When the flag is set, 0xFF is appended after the code bytes.
            if (osuExist)
            {
                command.Add(0xFF);
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.AddMarkingCode, _password, command.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.AddMarkingCode, _trace);
        }

        /// <summary>
        /// Команда FF4Dh / FF0Ch.
        /// Задает значение одного реквизита (TLV) текущего фискального документа.
        /// </summary>
        /// <param name="tag">Заголовок  ТЛВ – уникальный идентификатор
        /// параметра соответствующего кассового чека.Таблица 3.</param>
        /// <param name="input">текст реквизита
        /// Строка зависит от T – ТЛВ тега(Размер текстовых полей –
        /// максимальный, допустимый ФН)</param>
        /// <param name="free">если ФФД 1.1 тогда используется команда FF0Ch иначе  FF4Dh</param>
        public void AddTlv(ushort tag, object input, bool free = false)
        {
            // Sends one TLV as tag (2 bytes), value length (2 bytes) and value. For example, tag
            // 0x03F0 with a 3-byte value is sent as F0 03 03 00 followed by the three value bytes.
            if (_trace)
                PluginContext.Log.Info($"{(free ? "FF0Ch" : "FF4Dh")} AddTlv :: Тег = {tag} (0x{tag:X4}), Значение = {(input is byte[] b ? BitConverter.ToString(b) : input)}");

            var buffer = new List<byte>();
            buffer.AddRange(BitConverter.GetBytes(tag));

            // конвертируем объект
            byte[] req;
            // A string becomes Cp1251 bytes and a byte stays one byte. short, int and long are
            // passed through ShtrihHelper.TrimLeadingZeros, uint is always sent as 4 bytes, and a
            // byte[] is used as is.
            switch (input)
            {
                case string s:
                    req = s.ConvertToCp1251();
                    break;
                case byte b:
                    req = new byte[] { b };
                    break;
                case short s:
                    req = BitConverter.GetBytes(s);
                    req = ShtrihHelper.TrimLeadingZeros(req);
                    break;
                case uint i32:
                    req = BitConverter.GetBytes(i32);
                    break;
                case int i32:
                    req = BitConverter.GetBytes(i32);
                    req = ShtrihHelper.TrimLeadingZeros(req);
                    break;
                case long i64:
                    req = BitConverter.GetBytes(i64);
                    req = ShtrihHelper.TrimLeadingZeros(req);
                    break;
                case byte[] ba:
                    req = ba;
                    break;
                default:
                    // A null input reaches this case and throws on GetType rather than with the
                    // message.
                    throw new ArgumentException($"Unsupported type: {input.GetType()}");
            }

            // The 250-byte limit is checked on the encoded value, after conversion and trimming.
            if (req.Length > 250)
                throw new ArgumentException("Значение TLV превышает допустимое значение (макс. 250 bytes)");

            buffer.AddRange(BitConverter.GetBytes((ushort)req.Length));
            buffer.AddRange(req);

            // The free flag picks AddFreeTlv (FF0Ch) in place of AddTlv (FF4Dh). The payload is the
            // same for both.
            var command = free ? EnumGlobalCommand.AddFreeTlv : EnumGlobalCommand.AddTlv;
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                command, _password, buffer.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, command, _trace);
        }

        /// <summary>
        /// Registers one item operation with a fixed 26-byte header followed by the raw name bytes.
        /// </summary>
        public void OperationV2(int checkType, decimal amount, decimal price, int tax, int paymentItemSign, byte[] name, int section, int paymentTypeSign)
        {
            if (_trace)
            {
                var typeName = checkType == 1 ? "Приход" : checkType == 2 ? "Возврат прихода" : checkType == 3 ? "Расход" : checkType == 4 ? "Возврат расхода" : checkType.ToString();
                PluginContext.Log.Info($"FF46h OperationV2 :: Тип операции = {typeName}, Количество = {amount}, Цена = {price} р., Номер отдела = {section}, Признак способа расчёта = {paymentTypeSign}, Признак предмета расчёта = {paymentItemSign}");
            }

            // The header is the type byte, a 6-byte quantity and a 5-byte price, then 10 bytes of
            // 0xFF, then the tax, section, payment-method and item-type bytes.
            var command = new List<byte> { (byte)checkType };
            command.AddRange(ShtrihHelper.ConvertDecimalToSixBytes(amount));
            command.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(price));
            command.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
            // The tax index must be 1..10; TaxMap[tax] throws for any other value before anything
            // is sent.
            command.Add(TaxMap[tax]);
            command.Add((byte)section);
            command.Add((byte)paymentTypeSign);
            command.Add((byte)paymentItemSign);
            // The name is appended byte for byte with no length prefix or terminator, so it must
            // already be in the device encoding. A null name throws here.
            command.AddRange(name);

            var response = this._llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.OperationV2, this._password, command.ToArray(), this._trace));
            ShtrihHelper.ProcessResponse(this._llevel, response, EnumGlobalCommand.OperationV2, this._trace);
        }

        /// <summary>
        /// FF61h CheckMarkingCode  -  Проверка КМ
        /// </summary>
        public ICheckMarkingCodeStatus CheckMarkingCode(string markingCode)
        {
            if (_trace)
                PluginContext.Log.Info($"FF61h CheckMarkingCode :: Проверка кода маркировки, длина = {markingCode?.Length ?? 0}");

            // The request starts with the fixed bytes 0x01, 0x00, then the code length as one
            // byte, then 0x00, then the Cp1251 code.
            var param = new List<byte> { 0x01, 0x00, (byte)markingCode.Length, 0x00 };
            param.AddRange(markingCode.ConvertToCp1251());
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.CheckMarkingCode, _password, param.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.CheckMarkingCode, _trace);
            var res = response.ToList();
            // The two leading reply bytes are dropped, and CheckMarkingCodeStatus parses the rest.
            res.RemoveRange(0, 2);
            return new CheckMarkingCodeStatus(res.ToArray());
        }

        /// <summary>
        /// Sends the accept or reject decision as one byte (1 or 0). When tracing, it logs the
        /// reply byte at index 3 if the reply is longer than three bytes.
        /// </summary>
        public void AcceptMarkingCode(bool accept)
        {
            if (_trace)
                PluginContext.Log.Info("FF69h AcceptMarkingCode :: Решение = " + (accept ? "принять" : "отвергнуть"));

            byte[] param = { accept ? (byte)1 : (byte)0 };

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.AcceptMarkingCode, _password, param, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.AcceptMarkingCode, _trace);

            if (_trace && response.Length > 3)
                PluginContext.Log.Info($"FF69h AcceptMarkingCode :: Результат проверки (2106) = 0x{response[3]:X2}");
        }

        public void OpenCheque(int checkType)
        {
            if (_trace)
            {
                // 0x00-0x03 — обычные чеки, 0x80-0x83 — чеки коррекции
                var checkTypeName = checkType switch
                {
                    0x00 => "Продажа",
                    0x01 => "Покупка",
                    0x02 => "Возврат продажи",
                    0x03 => "Возврат покупки",
                    0x80 => "Коррекция прихода",
                    0x81 => "Коррекция расхода",
                    0x82 => "Коррекция возврата прихода",
                    0x83 => "Коррекция возврата расхода",
                    _ => checkType.ToString()
                };
                PluginContext.Log.Info($"8Dh OpenCheque :: Тип документа = {checkTypeName} (0x{checkType:X2})");
            }

            // The document type is cast to byte and sent as the only payload byte.
            var response = this._llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.OpenCheque, this._password, new byte[] { (byte)checkType }, this._trace));
            ShtrihHelper.ProcessResponse(this._llevel, response, EnumGlobalCommand.OpenCheque, this._trace);
        }

        /// <summary>
        /// Начало формирования чека коррекции в ФН (FF35h).
        /// </summary>
        public void BeginCorrectionCheque()
        {
            if (_trace)
                PluginContext.Log.Info("FF35h BeginCorrectionCheque :: начало формирования чека коррекции (ФН), ФФД 1.05");

            // Sends FnBeginCorrectionCheque with no payload.
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.FnBeginCorrectionCheque, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.FnBeginCorrectionCheque, _trace);
        }

        public void Beep()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.Beep, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.Beep, _trace);
        }

        public void OpenSession()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.OpenSession, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.OpenSession, _trace);
        }

        public void PrintReportWithoutCleaning()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.PrintReportWithoutCleaning, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintReportWithoutCleaning, _trace);
        }

        public void PrintReportWithCleaning()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.PrintReportWithCleaning, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintReportWithCleaning, _trace);
        }

        public DeviceInfoResponse GetDeviceType()
        {
            // This is the only command built with a null password.
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.GetDeviceType, null, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetDeviceType, _trace);
            return new DeviceInfoResponse(response);
        }

        public IFnStatusResponse GetFnStatus()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.GetFnStatus, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetFnStatus, _trace);
            return new FnStatusResponse(response);
        }

        public void CancelFnDocument()
        {
            if (_trace)
                PluginContext.Log.Info("FF08h CancelFnDocument :: отмена текущего документа в ФН");

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.FnCancelDocument, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.FnCancelDocument, _trace);
        }

        public IShiftStatusResponse GetFnGetCurrentSessionParams()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.FnGetCurrentSessionParams, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.FnGetCurrentSessionParams, _trace);
            return new ShiftStatusResponse(response);
        }

        public IShortEcrStatusResponse GetShortEcrStatus()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.GetShortEcrStatus, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetShortEcrStatus, _trace);
            return new ShortEcrStatusResponse(response, false);
        }

        public IFullEcrStatusResponse GetFullEcrStatus()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.FullEcrStatus, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.FullEcrStatus, _trace);
            return new PosCenterFullEcrStatusResponse(response);
        }

        public void PrintCopy()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.PrintCopy, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintCopy, _trace);
        }

        /// <summary>
        /// Picks one of three correction commands from which tax amounts are non-zero, builds its
        /// payload with CorrectionCommandHelper, then logs and sends it.
        /// </summary>
        public void CloseCorrection(byte correctionType, byte calculationSign, decimal totalSum, decimal cash, decimal card, decimal prepayment, decimal credit, decimal consideration, decimal nds20, decimal nds10, decimal nds0, decimal ndsWo, decimal nds20120, decimal nds10110, decimal nds5, decimal nds7, decimal nds5105, decimal nds7107, int taxType, decimal nds22 = 0m, decimal nds22122 = 0m)
        {
            // A zero totalSum is replaced by the sum of the five payment amounts, so cash 100 and
            // card 50 give 150. Any non-zero totalSum is used unchanged.
            var sum = totalSum == 0 ? cash + card + prepayment + credit + consideration : totalSum;
            Enum command;
            string commandName;
            byte[] payload;

            // The 22% block is checked first, so it takes precedence even when 5% or 7% amounts
            // are also present.
            if (CorrectionCommandHelper.HasVat22Block(nds22, nds22122))
            {
                // The command is refused only when capabilities are loaded and report no 22%
                // support. With unloaded capabilities the check is skipped and FF7Ch is sent.
                if (_capabilities.IsLoaded && !_capabilities.SupportsVat22)
                    throw new InvalidOperationException("NotSupportedByModel: ККТ не поддерживает НДС 22% (F7h бит 54) — команда FF7Ch недоступна.");

                command = EnumPosCenterCommand.FnFormCorrectionChequeV4;
                commandName = "FF7Ch";
                payload = CorrectionCommandHelper.BuildPosCenterFf7CPayload(correctionType, calculationSign, sum, cash, card, prepayment, credit, consideration,
                    nds20, nds10, nds0, ndsWo, nds20120, nds10110, nds5, nds7, nds5105, nds7107, nds22, nds22122, taxType).ToArray();
            }
            else if (CorrectionCommandHelper.HasVat5Or7Block(nds5, nds7, nds5105, nds7107))
            {
                // Used when there are no 22% amounts but at least one 5% or 7% amount. It takes
                // the same builder as FF4Ah, with its final flag set to true.
                command = EnumPosCenterCommand.FnFormCorrectionChequeV3;
                commandName = "FF77h";
                payload = CorrectionCommandHelper.BuildFf4A69Or77Payload(correctionType, calculationSign, sum, cash, card, prepayment, credit, consideration,
                    nds20, nds10, nds0, ndsWo, nds20120, nds10110, nds5, nds7, nds5105, nds7107, taxType, true).ToArray();
            }
            else
            {
                // Fallback when neither extended tax block is present; the builder's final flag is
                // false.
                command = EnumGlobalCommand.CorrectionV2;
                commandName = "FF4Ah (69)";
                payload = CorrectionCommandHelper.BuildFf4A69Or77Payload(correctionType, calculationSign, sum, cash, card, prepayment, credit, consideration,
                    nds20, nds10, nds0, ndsWo, nds20120, nds10110, nds5, nds7, nds5105, nds7107, taxType, false).ToArray();
            }

            // Logging happens after selection, so commandName always matches the command that is
            // sent.
            if (_trace)
            {
                PluginContext.Log.Info($"{commandName} CloseCorrection (PosCenter) :: Сумма расчёта = {sum} р., Наличные = {cash} р., Электронные = {card} р., Предоплата = {prepayment} р., Постоплата = {credit} р., Встречное представление = {consideration} р.");
                PluginContext.Log.Info($"{commandName} :: НДС20/22% = {nds20}, НДС10% = {nds10}, НДС0% = {nds0}, БезНДС = {ndsWo}, 20(22)/120(122) = {nds20120}, 10/110 = {nds10110}, НДС5% = {nds5}, НДС7% = {nds7}, 5/105 = {nds5105}, 7/107 = {nds7107}, НДС22% = {nds22}, 22/122 = {nds22122}, СНО = {taxType}");
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                command, _password, payload, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, command, _trace);
        }

        /// <summary>
        /// Closes the receipt with FF7Bh or FF76h. The fixed-layout payload is 196 bytes for the
        /// older command, or 206 bytes with two more zero five-byte fields for the newer one.
        /// </summary>
        public void CloseCheque(Dictionary<string, decimal> registerPayments, decimal prepayment, decimal credit, decimal consideration, decimal roundSum, int taxType)
        {
            // The newer command is used only when both the global 2026-taxes switch and the
            // device's 22% support are on.
            var useV4 = Extensions.EnableNewTaxes2026 && _capabilities.SupportsVat22;
            var command = useV4 ? EnumPosCenterCommand.FNCloseChequeExV4 : EnumPosCenterCommand.FNCloseCheckExV3;
            var commandName = useV4 ? "FF7Bh CloseCheque №4" : "FF76h CloseCheque №3";

            if (_trace)
            {
                var log = new StringBuilder(commandName + " (PosCenter) :: ");
                // Lists only positive payment sums; zero or missing types are left out of the log
                // line.
                for (var i = 1; i <= 13; i++)
                {
                    var sum = registerPayments.TryGetValue(i.ToString(), out var value) ? value : 0m;
                    if (sum > 0)
                        log.Append($"Сумма типа {i} = {sum} р.; ");
                }

                log.Append($"Предоплата(14) = {prepayment} р.; Постоплата(15) = {credit} р.; Встречное представление(16) = {consideration} р.; Округление = {roundSum} р.; СНО = {taxType}");
                PluginContext.Log.Info(log.ToString());
            }

            var data = new List<byte>();
            // Payment types are looked up by the string keys "1".."13". A missing key sends zero,
            // and keys outside that set are ignored.
            for (var i = 1; i <= 13; i++)
            {
                var sum = registerPayments.TryGetValue(i.ToString(), out var value) ? value : 0m;
                data.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(sum));
            }

            // Prepayment, credit and consideration follow the 13 payment sums, five bytes each.
            data.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(prepayment));
            data.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(credit));
            data.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(consideration));
            // The rounding amount is sent as one byte in hundredths, so 0.45 is sent as 45. The
            // fraction below a hundredth is truncated, and a result outside 0..255 throws
            // OverflowException.
            data.Add((byte)(roundSum * 100));
            // Ten zero five-byte fields, 50 bytes in all.
            for (var i = 0; i < 10; i++)
                data.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0m));

            // The newer command needs two more five-byte fields, which are also sent as zero.
            if (useV4)
            {
                data.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0m));
                data.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0m));
            }

            // The tax system byte is followed by 64 zero bytes, which end the payload.
            data.Add((byte)taxType);
            data.AddRange(new byte[64]);

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                command, _password, data.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, command, _trace);
        }

        public void ContinuePrint()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.ContinuePrint, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.ContinuePrint, _trace);
        }

        /// <summary>
        /// Requests the parameters of one font (font 1 by default) and parses the reply with
        /// FontParametersResponse.
        /// </summary>
        public FontParametersResponse GetFontParameters(byte fontNumber = 1)
        {
            if (_trace)
                PluginContext.Log.Info($"26h GetFontParameters :: Запрос параметров шрифта №{fontNumber}");

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.GetFontParameters, _password, new[] { fontNumber }, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetFontParameters, _trace);
            var result = new FontParametersResponse(response);

            if (_trace)
                PluginContext.Log.Info($"26h GetFontParameters :: Ответ: ширина области печати = {result.PrintAreaDots} пт., ширина символа = {result.CharacterWidth} пт., высота символа = {result.CharacterHeight} пт., всего шрифтов = {result.TotalFonts}");

            return result;
        }

        public void EndNonFiscalDocument()
        {
            // Sends the single byte 0x01 as payload, like EndDocument and CutPaper.
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(
                EnumGlobalCommand.EndNonFiscalDocument, _password, new byte[] { 0x01 }, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.EndNonFiscalDocument, _trace);
        }
    }
#pragma warning restore SA1402
}
