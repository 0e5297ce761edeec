/*
 * Turns the fiscal-printer operations of IShtrihPrinter into command parameter blocks and sends
 * them through the injected ILLevel link. Each method builds its parameter bytes, wraps them with
 * ShtrihHelper.CreateCommand together with the command id, the stored password and the trace flag,
 * runs them with Execute, and then hands the reply to ShtrihHelper.ProcessResponse. Query methods
 * read the reply only after that step, by stripping its leading bytes or passing it whole to a
 * response class. All fields are readonly and set once in the constructor, so calls share no
 * changing state. The class enforces no order between calls, apart from two multi-command
 * sequences: the QR code data is loaded before the print command, and the date is set and then
 * confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Utils;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.R2Electro
{
    internal sealed class R2MiddleWare : IShtrihPrinter
    {
        /// <summary>
        /// Low-level link that every command is executed on; replies come back as raw byte arrays.
        /// </summary>
        private readonly ILLevel _llevel;
        /// <summary>
        /// When true, methods write Russian-language trace lines to PluginContext.Log, and the flag
        /// is also passed on to CreateCommand and ProcessResponse.
        /// </summary>
        private readonly bool _trace;
        private readonly int _password;
        private readonly byte _deviceModel;
        private readonly DeviceCapabilities _capabilities;

        /// <summary>
        /// Expression-bodied, so a new dictionary is built on each access. The keys 1 to 6 map to
        /// single bits (3 gives 4, 6 gives 32), and 7 to 10 map to 0x80 combined with one bit (7
        /// gives 129, 10 gives 136). An index outside 1 to 10 makes the lookup in OperationV2 throw
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<int, byte> TaxMap => new Dictionary<int, byte>
        {
            {1, 1},
            {2, 2},
            {3, 4},
            {4, 8},
            {5, 16},
            {6, 32},
            {7, 129},
            {8, 130},
            {9, 132},
            {10, 136}
        };

        public R2MiddleWare(ILLevel llevel, int password, byte deviceModel, bool trace,
            DeviceCapabilities capabilities = null)
        {
            _llevel = llevel;
            _password = password;
            _trace = trace;
            _deviceModel = deviceModel;
            // A null capabilities argument is replaced by DeviceCapabilities.Unknown, so the field
            // is never null.
            _capabilities = capabilities ?? DeviceCapabilities.Unknown;
        }

        public void WriteTable(byte table, ushort rowNumber, byte field, object value)
        {
            if (_trace)
            {
                PluginContext.Log.Info($"1Eh WriteTable :: Таблица = {table}, Ряд = {rowNumber}, Поле = {field}, Значение = {value}");
            }

            // The row number goes low byte first: row 300 (0x012C) is sent as 0x2C, 0x01, after
            // the table byte and before the field byte.
            var commandParams = new List<byte>
            {
                table,
                (byte)(rowNumber & 0xFF),
                (byte)(rowNumber >> 8),
                field
            };

            // Integral values are appended in the machine byte order of BitConverter,
            // little-endian on x86/x64, at their own width: short is 2 bytes, int is 4 and long is
            // 8. A value of any other type, or null, matches no case, so only the four address
            // bytes are sent.
            switch (value)
            {
                case byte b:
                    commandParams.Add(b);
                    break;
                case short s:
                    commandParams.AddRange(BitConverter.GetBytes(s));
                    break;
                case int i:
                    commandParams.AddRange(BitConverter.GetBytes(i));
                    break;
                case long l:
                    commandParams.AddRange(BitConverter.GetBytes(l));
                    break;
                // Strings go out as CP1251 bytes followed by a terminating zero byte.
                case string s:
                    commandParams.AddRange(s.ConvertToCp1251());
                    commandParams.Add(0);
                    break;
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.WriteTable, _password,
                commandParams.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.WriteTable, _trace);
        }

        public string ReadTableAsString(byte table, ushort rowNumber, byte field)
        {
            byte[] parameters =
            {
                table,
                (byte) (rowNumber & 0xFF),
                (byte) (rowNumber >> 8),
                field
            };
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.ReadTable, _password,
                parameters, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.ReadTable, _trace);
            var result = response.ToList();
            // The first two reply bytes are dropped, and only the bytes after them are treated as
            // field contents.
            result.RemoveRange(0, 2);
            // Every zero byte is removed, not just the trailing padding, so an embedded zero also
            // disappears. The rest is decoded as CP1251, the code page WriteTable sends strings in.
            result.RemoveAll(x => x == 0);
            return Extensions.DeviceEncoding.GetString(result.ToArray());
        }

        public int ReadTableAsInteger(byte table, ushort rowNumber, byte field)
        {
            byte[] parameters =
            {
                table,
                (byte) (rowNumber & 0xFF),
                (byte) (rowNumber >> 8),
                field
            };
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.ReadTable, _password,
                parameters, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.ReadTable, _trace);
            var result = response.ToList();
            // Guards the RemoveRange below, which would throw ArgumentException on a reply shorter
            // than two bytes.
            if (result.Count < 2)
            {
                throw new InvalidOperationException("Получено недостаточно данных от команды");
            }

            result.RemoveRange(0, 2);
            // The field width is taken from the length that remains. One byte is returned
            // unsigned; two bytes are read as a signed Int16, so E8 03 gives 1000 and FF FF gives
            // -1; four bytes are read as Int32. A length of 0, 3 or more than 4 throws.
            switch (result.Count)
            {
                case 1:
                    return result[0];
                case 2:
                    return BitConverter.ToInt16(result.ToArray(), 0);
                case 4:
                    return BitConverter.ToInt32(result.ToArray(), 0);
                default:
                    throw new InvalidOperationException(
                        $"Неожиданная длина данных ({result.Count}) при преобразовании в integer");
            }
        }

        public void PaperScroll(byte scrollLen, EnumPrinterFlags flags)
        {
            PluginContext.Log.Info($"PaperScroll :: запущен. Прокрутить {scrollLen} строк");

            // The flag byte goes before the number of lines to scroll.
            var commandParams = new List<byte>
            {
                flags.ToByte(),
                scrollLen
            };

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.PaperScroll, _password,
                commandParams.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PaperScroll, _trace);
            PluginContext.Log.Info("Print :: завершен");
        }

        public void Print(byte fontSize, EnumPrinterFlags flags, string input)
        {
            if (_trace)
            {
                // Only the first 50 characters are logged, so long receipt text does not fill the
                // trace.
                var printTrace = input?.Length > 50 ? input.Substring(0, 50) + "..." : input;
                PluginContext.Log.Info($"2Fh Print :: Шрифт = {fontSize}, Флаги = {flags}, Текст = \"{printTrace}\"");
            }

            PluginContext.Log.Info("Print :: запущен");

            var commandParams = new List<byte>
            {
                flags.ToByte(),
                fontSize
            };

            // Null or empty text is replaced with one space, so the command always carries at
            // least one text byte.
            if (string.IsNullOrEmpty(input))
            {
                input = " ";
            }

            commandParams.AddRange(input.ConvertToCp1251());

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.PrintBySpecificFont, _password,
                commandParams.ToArray(), true));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintBySpecificFont, _trace);
            PluginContext.Log.Info("Print :: завершен");
        }

        public void PrintEan13(string input)
        {
            // Convert.ToUInt64 throws FormatException for text that is not digits. Values above
            // 999999999999, the twelve-digit maximum, are rejected before anything is sent.
            var barcode = Convert.ToUInt64(input);
            if (barcode > 999999999999)
            {
                throw new Exception("Значение EAN больше допустимого");
            }

            // The barcode is packed into five bytes, most significant first: 123456789012 =
            // 0x1CBE991A14 becomes 1C BE 99 1A 14.
            var mfParameters = new byte[5];
            mfParameters[0] = (byte) ((barcode >> 32) & 0xFF);
            mfParameters[1] = (byte) ((barcode >> 24) & 0xFF);
            mfParameters[2] = (byte) ((barcode >> 16) & 0xFF);
            mfParameters[3] = (byte) ((barcode >> 8) & 0xFF);
            mfParameters[4] = (byte) ((barcode >> 0) & 0xFF);

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.PrintEan13, _password,
                mfParameters, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintEan13, _trace);
        }

        public void EndDocument()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.EndDocument, _password,
                new byte[] { 1 }, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.EndDocument, _trace);
        }

        public void CutPaper()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.CutPaper, _password,
                new byte[] {1},
                _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.CutPaper, _trace);
        }

        public void PrintQr(string input, byte size, byte correction, byte align, EnumPrinterFlags flags)
        {
            PluginContext.Log.Info("PrintQr :: запущен");
            // The length limits below are checked against the CP1251 byte count, not the character
            // count.
            var data = input.ConvertToCp1251();

            if (data.Length > 70891)
            {
                throw new Exception("Длина данных в QR коде не может быть больше 70891");
            }

            // The data is uploaded in blocks, and each block is one LoadQrCode command. More than
            // 128 chunks is rejected before any block is sent.
            var chunks = ShtrihHelper.Split(data, 64);
            byte rowNumber = 0;
            if (chunks.Count > 128)
            {
                throw new Exception("Количество передаваемых пакетов для QR кода > 128");
            }

            foreach (var chunk in chunks)
            {
                // Each block starts with 0x00 and then its sequence number; rowNumber counts 0 to
                // 127 at most, so the byte cannot wrap.
                var commandParams = new List<byte>
                {
                    0x00,
                    rowNumber
                };

                commandParams.AddRange(chunk);
                // A chunk shorter than 64 bytes, such as a final remainder of 10, is zero-filled
                // to 64 so that each block has the same layout.
                if (chunk.Length < 64)
                {
                    commandParams.AddRange(new byte[64 - chunk.Length]);
                }

                var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.LoadQrCode, _password,
                    commandParams.ToArray(), _trace));

                ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.LoadQrCode, _trace);
                rowNumber++;
            }

            // Print parameters: 0x03, the total data length, three zero bytes, size, a zero byte,
            // correction and align.
            var commandParams2 = new List<byte> {0x03};

            // The length is two bytes in machine byte order, for example 300 goes out as 2C 01 on
            // x86/x64. Convert.ToUInt16 would throw above 65535, but the chunk limit stops such
            // data earlier.
            commandParams2.AddRange(BitConverter.GetBytes(Convert.ToUInt16(data.Length)));
            commandParams2.Add(0x00);
            commandParams2.Add(0x00);
            commandParams2.Add(0x00);
            commandParams2.Add(size);
            commandParams2.Add(0x00);
            // Correction is validated only after all blocks have been uploaded, so an invalid
            // value throws with the data already loaded on the device.
            if (correction > 0x03)
            {
                throw new Exception("Неверное значение коррекции");
            }

            commandParams2.Add(correction);
            commandParams2.Add(align);

            var response2 = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.PrintQrCode, _password,
                commandParams2.ToArray(), _trace));

            ShtrihHelper.ProcessResponse(_llevel, response2, EnumGlobalCommand.PrintQrCode, _trace);
            PluginContext.Log.Info("PrintQr :: завершен");
        }

        public void SetDate(DateTime dt)
        {
            if (_trace)
            {
                PluginContext.Log.Info($"22h SetDate :: Дата = {dt:dd.MM.yyyy}");
            }

            PluginContext.Log.Info("SetDate :: запущен");
            // Day, month and only the last two digits of the year (the year modulo 100).
            var parameters = new byte[] { (byte)dt.Day, (byte)dt.Month, (byte)(dt.Year % 100) };

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.SetDate, _password,
                parameters, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.SetDate, _trace);

            // The same three bytes are sent a second time with ConfirmDate; the date command is
            // treated as a two-step set-and-confirm.
            response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.ConfirmDate, _password,
                parameters, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.ConfirmDate, _trace);
            PluginContext.Log.Info("SetDate :: завершен");
        }

        public void CancelCheque()
        {
            var response =
                _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.CancelCheque, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.CancelCheque, _trace);
        }

        public void SetTime(DateTime dt)
        {
            if (_trace)
            {
                PluginContext.Log.Info($"21h SetTime :: Время = {dt:HH:mm:ss}");
            }

            // Hour, minute and second, one byte each.
            var exparams = new byte[] {(byte) dt.Hour, (byte) dt.Minute, (byte) dt.Second};
            var response =
                _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.SetTime, _password, exparams, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.SetTime, _trace);
        }

        public void CashIncome(decimal taskSum)
        {
            if (_trace)
            {
                PluginContext.Log.Info($"50h CashIncome :: Сумма внесения = {taskSum} р.");
            }

            // The amount is encoded by ShtrihHelper.ConvertDecimalToFiveBytes; CashOutcome uses
            // the same encoding.
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.CashIncome, _password,
                ShtrihHelper.ConvertDecimalToFiveBytes(taskSum), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.CashIncome, _trace);
        }

        public void CashOutcome(decimal taskSum)
        {
            if (_trace)
            {
                PluginContext.Log.Info($"51h CashOutcome :: Сумма выплаты = {taskSum} р.");
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.CashOutcome, _password,
                ShtrihHelper.ConvertDecimalToFiveBytes(taskSum), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.CashOutcome, _trace);
        }

        public void OpenDrawer(int drawNo)
        {
            // The drawer number is cast to byte, so only its low eight bits are sent.
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.OpenDrawer, _password,
                new byte[] {(byte) drawNo}, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.OpenDrawer, _trace);
        }

        public decimal GetMoneyRegistrer(byte registry)
        {
            if (_trace)
            {
                PluginContext.Log.Info($"1Ah GetMoneyRegister :: Номер регистра = {registry}");
            }

            var exContent = new List<byte> {registry};
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.GetMoneyRegister, _password,
                exContent.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetMoneyRegister, _trace);
            // The first three reply bytes are skipped. Two zero bytes are appended so that a
            // six-byte remainder fills the eight bytes ToUInt64 reads in machine byte order. The
            // result is taken as hundredths: 10 27 00 00 00 00 is 10000, which is returned as
            // 100.00.
            var result = response.ToList();
            result.RemoveRange(0, 3);
            result.AddRange(new byte[2]);
            var number = BitConverter.ToUInt64(result.ToArray(), 0);
            return (decimal) number / 100;
        }

        public void AddMarkingCode(string markingCode, bool osuExist = false)
        {
            if (_trace)
            {
                var markingCodeTrace = markingCode?.Length > 30 ? markingCode.Substring(0, 30) + "..." : markingCode;
                PluginContext.Log.Info($"FF67h AddMarkingCode :: Длина КМ = {markingCode?.Length ?? 0}, Код маркировки = \"{markingCodeTrace}\" Признак ОСУ = {osuExist}");
            }

            // The length byte is the character count of the code, and the CP1251 bytes of the code
            // follow it.
            var exContent = new List<byte> { (byte)markingCode.Length };
            exContent.AddRange(markingCode.ConvertToCp1251());
            // With osuExist a trailing 0xFF byte is appended after the code.
            if (osuExist)
            {
                exContent.Add(0xFF);
            }
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.AddMarkingCode, _password, exContent.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.AddMarkingCode, _trace);
        }

        public void AddTlv(ushort tag, object input, bool free = false)
        {
            if (_trace)
            {
                var valueTrace = input is byte[] bytes ? BitConverter.ToString(bytes) : input;
                PluginContext.Log.Info($"{(free ? "FF0Ch" : "FF4Dh")} AddTlv :: Тег = {tag} (0x{tag:X4}), Значение = {valueTrace}");
            }

            var exContent = new List<byte>();

            // The tag goes first as two bytes in machine byte order, so tag 1008 (0x03F0) becomes
            // F0 03 on x86/x64.
            exContent.AddRange(BitConverter.GetBytes(tag));

            byte[] data;

            // The value type picks the encoding. Strings become CP1251; short, int and long pass
            // through TrimLeadingZeros; byte[] is sent as given. Any other type throws
            // ArgumentException.
            switch (input)
            {
                case string s:
                    data = s.ConvertToCp1251();
                    break;
                case byte b:
                    data = new[] { b };
                    break;
                case short sh:
                    data = BitConverter.GetBytes(sh).TrimLeadingZeros();
                    break;
                // A uint keeps all four bytes and is not trimmed like the signed integer types.
                case uint u:
                    data = BitConverter.GetBytes(u);
                    break;
                case int i:
                    data = BitConverter.GetBytes(i).TrimLeadingZeros();
                    break;
                case long l:
                    data = BitConverter.GetBytes(l).TrimLeadingZeros();
                    break;
                case byte[] a:
                    data = a;
                    break;
                default:
                    throw new ArgumentException($"Unsupported type: {input.GetType()}");
            }

            // The encoded value may be at most 250 bytes; the check runs after encoding, so a
            // CP1251 string is measured in bytes.
            if (data.Length > 250)
            {
                throw new ArgumentException("Значение TLV превышает допустимое значение (макс. 250 bytes)");
            }

            // The value length is written as two bytes between the tag and the value.
            exContent.AddRange(BitConverter.GetBytes((ushort)data.Length));
            exContent.AddRange(data);

            // The free flag picks AddFreeTlv over AddTlv; the trace prefix follows the same
            // choice.
            var command = free ? EnumGlobalCommand.AddFreeTlv : EnumGlobalCommand.AddTlv;

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(command, _password, exContent.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, command, _trace);
        }

        public void OperationV2(int checkType, decimal amount, decimal price,
            int tax, int paymentItemSign, byte[] name,
            int section, int paymentTypeSign)
        {
            if (_trace)
            {
                // Names for types 1 to 4 are used only in the log; any other value is logged as
                // its number and still sent.
                var typeStr = checkType switch
                {
                    1 => "Приход",
                    2 => "Возврат прихода",
                    3 => "Расход",
                    4 => "Возврат расхода",
                    _ => checkType.ToString()
                };
                PluginContext.Log.Info($"FF46h OperationV2 :: Тип операции = {typeStr}, Количество = {amount}, Цена = {price} р., Номер отдела = {section}, Признак способа расчёта = {paymentTypeSign}, Признак предмета расчёта = {paymentItemSign}");
            }

            // Layout: operation type, the six-byte quantity, the five-byte price, ten 0xFF bytes,
            // the tax byte, the section, the payment-method sign and the payment-item sign, and
            // then the name bytes.
            var exparams = new List<byte>
            {
                (byte)checkType
            };
            exparams.AddRange(ShtrihHelper.ConvertDecimalToSixBytes(amount));
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(price));
            // Ten 0xFF bytes fill a fixed ten-byte slot between price and tax.
            exparams.AddRange(new byte[] {255, 255, 255, 255, 255, 255, 255, 255, 255, 255});
            // The tax index is mapped through TaxMap, so tax 3 is sent as 4; the section and both
            // signs are cast to byte, which keeps only their low eight bits.
            exparams.Add(TaxMap[tax]);
            exparams.Add((byte)section);
            exparams.Add((byte)paymentTypeSign);
            exparams.Add((byte)paymentItemSign);
            // The name is appended as raw bytes, with no encoding or length prefix; the caller
            // prepares them.
            exparams.AddRange(name);

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.OperationV2, _password,
                exparams.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.OperationV2, _trace);
        }

        public ICheckMarkingCodeStatus CheckMarkingCode(string markingCode)
        {
            if (_trace)
            {
                PluginContext.Log.Info($"FF61h CheckMarkingCode :: Проверка кода маркировки, длина = {markingCode?.Length ?? 0}");
            }

            // Four header bytes go before the code, 0x01, 0x00, the code length and 0x00, and then
            // the CP1251 bytes of the code.
            var exContent = new List<byte> {0x01, 0x00, (byte)markingCode.Length, 0x00};
            exContent.AddRange(markingCode.ConvertToCp1251());
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.CheckMarkingCode, _password, exContent.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.CheckMarkingCode, _trace);
            var result = response.ToList();
            // The first two reply bytes are dropped and the rest is given to
            // CheckMarkingCodeStatus to parse.
            result.RemoveRange(0, 2);
            return new CheckMarkingCodeStatus(result.ToArray());
        }

        public void AcceptMarkingCode(bool accept)
        {
            if (_trace)
            {
                PluginContext.Log.Info($"FF69h AcceptMarkingCode :: Решение = {(accept ? "принять" : "отвергнуть")}");
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.AcceptMarkingCode, _password, new byte[]{(byte)(accept ? 1 : 0)}, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.AcceptMarkingCode, _trace);
            // The byte at index 3 is logged only when the reply is long enough to hold it.
            if (_trace && response.Length > 3)
            {
                PluginContext.Log.Info($"FF69h AcceptMarkingCode :: Результат проверки (2106) = 0x{response[3]:X2}");
            }
        }

        public void OpenCheque(int checkType)
        {
            if (_trace)
            {
                // The names here are for the log only; the byte sent is checkType cast to byte, so
                // 0x80 to 0x83 go out unchanged.
                var typeStr = checkType switch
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
                PluginContext.Log.Info($"8Dh OpenCheque :: Тип документа = {typeStr} (0x{checkType:X2})");
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.OpenCheque, _password,
                new byte[] {(byte) checkType}, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.OpenCheque, _trace);
        }

        public void BeginCorrectionCheque()
        {
            if (_trace)
            {
                PluginContext.Log.Info("FF35h BeginCorrectionCheque :: начало формирования чека коррекции (ФН), ФФД 1.05");
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.FnBeginCorrectionCheque, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.FnBeginCorrectionCheque, _trace);
        }

        public void Beep()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.Beep, _password,
                null,
                _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.Beep, _trace);
        }

        public void OpenSession()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.OpenSession, _password,
                null,
                _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.OpenSession, _trace);
        }

        public void PrintReportWithoutCleaning()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.PrintReportWithoutCleaning,
                _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintReportWithoutCleaning, _trace);
        }

        public void PrintReportWithCleaning()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.PrintReportWithCleaning,
                _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintReportWithCleaning, _trace);
        }

        public DeviceInfoResponse GetDeviceType()
        {
            // This query is built with a null password, unlike the other commands of this class.
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.GetDeviceType, null, null,
                _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetDeviceType, _trace);
            return new DeviceInfoResponse(response);
        }

        public FontParametersResponse GetFontParameters(byte fontNumber = 1)
        {
            if (_trace)
            {
                PluginContext.Log.Info($"26h GetFontParameters :: Запрос параметров шрифта №{fontNumber}");
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.GetFontParameters, _password,
                new[] {fontNumber}, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetFontParameters, _trace);
            // The reply is parsed once, and the same object serves both the trace line and the
            // return value.
            var result = new FontParametersResponse(response);
            if (_trace)
            {
                PluginContext.Log.Info($"26h GetFontParameters :: Ответ: ширина области печати = {result.PrintAreaDots} пт., ширина символа = {result.CharacterWidth} пт., высота символа = {result.CharacterHeight} пт., всего шрифтов = {result.TotalFonts}");
            }

            return result;
        }

        public IFnStatusResponse GetFnStatus()
        {
            var response =
                _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.GetFnStatus, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetFnStatus, _trace);
            return new FnStatusResponse(response);
        }

        public void CancelFnDocument()
        {
            if (_trace)
            {
                PluginContext.Log.Info("FF08h CancelFnDocument :: отмена текущего документа в ФН");
            }

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.FnCancelDocument, _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.FnCancelDocument, _trace);
        }

        public IShiftStatusResponse GetFnGetCurrentSessionParams()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.FnGetCurrentSessionParams,
                _password, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.FnGetCurrentSessionParams, _trace);
            return new ShiftStatusResponse(response);
        }

        public IShortEcrStatusResponse GetShortEcrStatus()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.GetShortEcrStatus, _password,
                null,
                _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetShortEcrStatus, _trace);
            return new ShortEcrStatusResponse(response, false);
        }

        public IFullEcrStatusResponse GetFullEcrStatus()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.FullEcrStatus, _password,
                null,
                _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.FullEcrStatus, _trace);
            return new R2FullEcrStatusResponse(response);
        }

        public void PrintCopy()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.PrintCopy, _password, null,
                _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.PrintCopy, _trace);
        }

        public void CloseCorrection(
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
            decimal nds22 = 0m,
            decimal nds22122 = 0m)
        {
            // A zero total is replaced by the sum of the five payment kinds: cash 100 and card 50
            // give 150. Any nonzero total is sent as given.
            var sumTotal = totalSum == 0 ? cash + card + prepayment + credit + consideration : totalSum;

            // CorrectionCommandHelper decides from the four 5%/7% amounts whether the extended
            // payload is built; the trace reports it as 89 bytes against 69.
            var ff4aExt = CorrectionCommandHelper.UseRrFf4AExtendedLength(nds5, nds7, nds5105, nds7107);

            // The 20% and 22% amounts share one field, as do 20/120 and 22/122: nds20 = 10 with
            // nds22 = 5 sends 15.
            var vat22Field = nds20 + nds22;
            var vat22120Field = nds20120 + nds22122;

            if (_trace)
            {
                PluginContext.Log.Info($"FF4Ah CloseCorrection ({(ff4aExt ? 89 : 69)} байт) :: Сумма общая = {sumTotal} р., Наличные = {cash} р., Безналичные = {card} р., Предоплата = {prepayment} р., Кредит = {credit} р., Встречное предоставление = {consideration} р.");
                PluginContext.Log.Info($"FF4Ah CloseCorrection :: НДС20(22)% = {vat22Field}, НДС10% = {nds10}, НДС0% = {nds0}, БезНДС = {ndsWo}, НДС20/120(22/122) = {vat22120Field}, НДС10/110 = {nds10110}, НДС5% = {nds5}, НДС7% = {nds7}, СНО = {taxType}");
            }

            var commandParams = ff4aExt
                ? CorrectionCommandHelper.BuildRrFf4A89Payload(
                    correctionType,
                    calculationSign,
                    sumTotal,
                    cash,
                    card,
                    prepayment,
                    credit,
                    consideration,
                    vat22Field,
                    nds10,
                    nds0,
                    ndsWo,
                    vat22120Field,
                    nds10110,
                    nds5,
                    nds7,
                    nds5105,
                    nds7107,
                    taxType)
                : CorrectionCommandHelper.BuildFf4A69Or77Payload(
                    correctionType,
                    calculationSign,
                    sumTotal,
                    cash,
                    card,
                    prepayment,
                    credit,
                    consideration,
                    vat22Field,
                    nds10,
                    nds0,
                    ndsWo,
                    vat22120Field,
                    nds10110,
                    nds5,
                    nds7,
                    nds5105,
                    nds7107,
                    taxType,
                    false);

            // This command id comes from EnumR2Command rather than EnumGlobalCommand, as does the
            // one in CloseCheque.
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumR2Command.FNCloseCorrectionV2, _password,
                commandParams.ToArray(), _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumR2Command.FNCloseCorrectionV2, _trace);
        }

        public void CloseCheque(Dictionary<string, decimal> registerPayments, decimal prepayment, decimal credit, decimal consideration, decimal roundSum, int taxType)
        {
            if (_trace)
            {
                var paymentsStr = new StringBuilder("FF45h CloseCheque :: ");
                // The trace lists only positive payment sums, but the payload below always carries
                // all 13.
                for (int i = 1; i <= 13; i++)
                {
                    var key = i.ToString();
                    var sum = registerPayments.TryGetValue(key, out var s) ? s : 0m;
                    if (sum > 0)
                        paymentsStr.Append($"Сумма типа {i} = {sum} р.; ");
                }
                paymentsStr.Append($"Предоплата = {prepayment} р.; Кредит = {credit} р.; Встречное предоставление = {consideration} р.; Округление = {roundSum} р.; СНО = {taxType}");
                PluginContext.Log.Info(paymentsStr.ToString());
            }

            var exparams = new List<byte>();

            // The payment sums are looked up under the keys "1" to "13" in that fixed order; a
            // missing key is sent as zero, and a key outside that range is ignored.
            for (int i = 1; i <= 13; i++)
            {
                var key = i.ToString();
                var sum = registerPayments.TryGetValue(key, out var s) ? s : 0m;
                exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(sum));
            }

            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(prepayment));
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(credit));
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(consideration));

            // Rounding is sent as whole hundredths in one byte: 0.45 becomes 45. A value that
            // falls outside 0 to 255 after scaling, such as 3.00, makes the decimal-to-byte cast
            // throw OverflowException.
            exparams.Add((byte)(roundSum * 100));

            // Six five-byte fields of the layout are filled with zero and cannot be set through
            // this method.
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));

            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));

            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));

            // The tax-system byte sits between the zero-filled fields and the 64-byte text area.
            exparams.Add((byte)taxType);

            exparams.AddRange(new byte[64]); //statusText

            // Four more zero five-byte fields end the payload.
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));
            exparams.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(0));

            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumR2Command.FnCloseCheckExV2, _password,
                exparams.ToArray(), _trace));

            ShtrihHelper.ProcessResponse(_llevel, response, EnumR2Command.FnCloseCheckExV2, _trace);
        }

        public void ContinuePrint()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.ContinuePrint, _password,
                null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.ContinuePrint, _trace);
        }

        public void EndNonFiscalDocument()
        {
            // A single byte of 1 is the only parameter, as in EndDocument and CutPaper.
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.EndNonFiscalDocument, _password, new byte[]{1}, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.EndNonFiscalDocument, _trace);
        }
    }
}
