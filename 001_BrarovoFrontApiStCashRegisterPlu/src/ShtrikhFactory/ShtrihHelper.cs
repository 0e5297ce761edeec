using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;
using Brarovo.Front.Api.StCashRegisterPlugin.LLevel;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory
{
    internal static class ShtrihHelper
    {
        public static List<FiscalRegisterTaxItem> Taxes = new List<FiscalRegisterTaxItem>(10)
        {
            Extensions.EnableNewTaxes2026 ? new FiscalRegisterTaxItem("1", true, false, 22, "НДС 22%") : new FiscalRegisterTaxItem("1", true, false, 20, "НДС 20%"), // 1 - ставка НДС 22,0% при приходе (новая с 01.01.2026)/20,0% при приходе при расчете НДС
            new FiscalRegisterTaxItem("2", true, false, 10, "НДС 10%"), // 2 - ставка НДС 10,0% при приходе при расчете НДС
            new FiscalRegisterTaxItem("3", true, false, 0, "НДС 0%"), // 3 - ставка НДС 0,0% при приходе при расчете НДС
            new FiscalRegisterTaxItem("4", false, false, 0, "БЕЗ НДС"), // 4 - без НДС при приходе
            Extensions.EnableNewTaxes2026 ? new FiscalRegisterTaxItem("5", true, true, 22, "НДС 22/122") : new FiscalRegisterTaxItem("5", true, true, 20, "НДС 20/120"), // 5 - ставка НДС 22/122 при приходе (новая с 01.01.2026)/20/120 при приходе при расчете НДС
            new FiscalRegisterTaxItem("6", true, true, 10, "НДС 10/110"), // 6 - ставка НДС 10/110 при приходе при расчете НДС
            new FiscalRegisterTaxItem("7", true, false, 5, "НДС 5%"), // 7 - ставка НДС 5,0% при приходе
            new FiscalRegisterTaxItem("8", true, false, 7, "НДС 7%"), // 8 - ставка НДС 7,0% при приходе
            new FiscalRegisterTaxItem("9", true, true, 5, "НДС 5/105"), // 9 - ставка НДС 5/105 при приходе
            new FiscalRegisterTaxItem("10", true, true, 7, "НДС 7/107") // 10 - ставка НДС 7/107 при приходе
        };

        /// <summary>
        /// Разрешено ли запрашивать текстовое описание ошибки командой 6Bh.
        /// </summary>
        internal static bool ErrorDescriptionSupported = true;

        public static int FindTaxId(ChequeSale item)
        {
            // An explicit numeric TaxId on the item overrides any lookup by rate.
            var taxIdStr = item.TaxId;
            if (int.TryParse(taxIdStr, out var taxId))
                return taxId;

            if (item.IsTaxable)
            {
                if (item.Vat != null)
                {
                    // The match needs all three of percent, taxable flag and calculated flag to
                    // agree, so 20% with IsCalculated maps to code 5 rather than 1.
                    var tax = Taxes.FirstOrDefault(x => (x.TaxPercent == item.Vat.Value && x.IsTaxable == item.IsTaxable && x.IsCalculated == item.IsCalculated));
                    if (tax != null)
                    {
                        return Convert.ToInt32(tax.TaxId);
                    }

                    // Fallback for 20% and 22% when the table holds the other rate, so one table
                    // serves both: 22% not calculated gives 1, 22/122 gives 5.
                    switch (item.Vat.Value)
                    {
                        case 20m when !item.IsCalculated:
                        case 22m when !item.IsCalculated:
                            taxId = 1;
                            break;

                        case 20m when item.IsCalculated:
                        case 22m when item.IsCalculated:
                            taxId = 5;
                            break;

                        default:
                            throw new DeviceException($"НЕ НАЙДЕНА СТАВКА У ПОЗИЦИИ '{item.Name}' ({item.Code}) taxPercent={item.Vat} / isTaxable={item.IsTaxable} / isCalculated={item.IsCalculated}");
                    }
                }
                else
                    throw new DeviceException("НЕИЗВЕСТНАЯ НАЛОГОВАЯ СТАВКА У ПОЗИЦИИ '" + item.Name + "' (" + item.Code + ") (item.Vat=null).");
            }
            else
            {
                // Every non-taxable item gets code 4 whatever its Vat value.
                taxId = 4;
            }

            return taxId;
        }

        internal static byte[] TrimLeadingZeros(byte[] bytes)
        {
            var leadingZeros = 0;

            // Scans from the end, so this removes trailing zero bytes, which are the high-order
            // bytes of a little-endian number; {0x10,0x27,0,0} becomes {0x10,0x27}.
            for (var i = bytes.Length - 1; i >= 0; i--)
            {
                if (bytes[i] != 0x00) break;
                leadingZeros++;
            }

            // An all-zero or empty input gives one zero byte, never an empty array.
            if (leadingZeros == bytes.Length)
                return new byte[] { 0x00 };

            var length = bytes.Length - leadingZeros;
            var output = new byte[length];
            Array.Copy(bytes, 0, output, 0, length);

            return output;
        }

        /// <summary>
        /// Frame is STX, length, command code, optional 4-byte little-endian password, extra data,
        /// then LRC.
        /// </summary>
        internal static byte[] CreateCommand(Enum enumCommand, int? password, byte[] extraData, bool trace)
        {
            byte[] command = enumCommand.GetCommandCode();
            var passwordBytes = Array.Empty<byte>();

            if (password != null)
                passwordBytes = BitConverter.GetBytes((int)password);


            // Общая длина локального пакета: код команды + пароль + дополнительные данные
            var lengthPackage = command.Length +
                                passwordBytes.Length +
                                (extraData != null ? extraData.Length : 0);

            // Буфер пакета: STX + длина + NData + LRC
            var package = new byte[1 /* STX */ + 1 /* длина */ + lengthPackage + 1 /* LRC */];
            int offset = 0;

            // STX
            package[offset++] = (byte)StLControlCharacters.STX;

            // Длина: число байт, следующих за этим полем и предшествующих LRC
            // [команда][пароль?][доп. данные?]
            package[offset++] = (byte)lengthPackage;

            // Копируем код команды
            Array.Copy(command, 0, package, offset, command.Length);
            offset += command.Length;

            // Копируем пароль (если есть)
            if (password != null)
            {
                Array.Copy(passwordBytes, 0, package, offset, passwordBytes.Length);
                offset += passwordBytes.Length;
            }

            // Копируем дополнительные данные (если есть)
            if (extraData != null)
            {
                Array.Copy(extraData, 0, package, offset, extraData.Length);
                offset += extraData.Length;
            }

            // LRC: исключение STX (индекс 0), начиная с длины (индекс 1)
            var lrc = CalculateLrc(package, 1, lengthPackage + 1 /* длина */);
            package[offset] = lrc;

            if (trace) PluginContext.Log.Info($"CreateCommand :: Создан запрос '{enumCommand}'");

            return package;
        }



        private static byte CalculateLrc(byte[] data, int start, int length)
        {
            byte lrc = 0;
            for (int i = start; i < start + length; i++)
            {
                lrc ^= data[i];
            }
            return lrc;
        }



        /// <summary>
        /// Returns on error code 0 and otherwise always throws; the error byte follows the echoed
        /// command code.
        /// </summary>
        internal static void ProcessResponse(ILLevel llevel, byte[] response, Enum enumCommand, bool trace)
        {
            var requestCommand = enumCommand.GetCommandCode();
            //Проверка эха кода команды в начале ответа
            var responseCommand = response.Take(requestCommand.Length).ToArray();

            if (response.Length >= requestCommand.Length + 1 && responseCommand.SequenceEqual(requestCommand))
            {
                if (response[requestCommand.Length] == 0)
                {
                    if (trace) PluginContext.Log.Info($"{enumCommand} :: Ответ ФР: код ошибки = 0 (успех)");
                    return;
                }

                // When 6Bh is disabled, the code is looked up only in the local StError table.
                if (!ErrorDescriptionSupported)
                {
                    // Сначала пробуем поиск в стандартном списке ошибок
                    if (GlobalResponses.StError.List.TryGetValue(response[requestCommand.Length], out var desc))
                        throw new InvalidOperationException(desc);

                    throw new InvalidOperationException($"Не удалось определить код ошибки ответа : {response[requestCommand.Length]}. Уточните в ЦТО.");
                }

                // Ответ содержит код ошибки
                // Запросим описание кода ошибки
                var errorResponse = llevel.Execute(CreateCommand(EnumGlobalCommand.ErrorDescription, null, new byte[] { response[requestCommand.Length] }, trace));

                // В ответе первые два байта код и ошибка, потом кодировка 1251.
                // Преобразуем в список
                var errorResponseList = errorResponse?.ToList() ?? new List<byte>();

                // Fewer than 3 bytes means there is no text after the two header bytes, so the
                // local table is used.
                if (errorResponseList.Count < 3)
                {
                    // Сначала пробуем поиск в стандартном списке ошибок
                    if (GlobalResponses.StError.List.TryGetValue(response[requestCommand.Length], out var desc))
                        throw new InvalidOperationException(desc);

                    throw new InvalidOperationException($"Не удалось определить код ошибки ответа : {response[requestCommand.Length]}. Уточните в ЦТО.");
                }

                // Отбрасываем код и ошибку
                errorResponseList.RemoveRange(0, 2);

                // Теперь декодируем из кодировки устройства
                var errorResponseByteAfterDeviceEncoding = Encoding.Convert(Extensions.DeviceEncoding, Encoding.UTF8, errorResponseList.ToArray());
                var errorResponseString = Encoding.UTF8.GetString(errorResponseByteAfterDeviceEncoding);

                PluginContext.Log.Error($"{enumCommand.ToString()} : {errorResponseString}");

                if (string.IsNullOrEmpty(errorResponseString))
                    throw new InvalidOperationException($"Ответ ККТ. Не удалось определить код ошибки ответа : {response[requestCommand.Length]}. Уточните в ЦТО.");

                throw new InvalidOperationException($"{enumCommand} : {errorResponseString}");
            }

            // Also reached when the reply is shorter than code plus error byte.
            throw new InvalidOperationException($"Response does not match expected command code for {enumCommand}.");

        }

        internal static byte[] ConvertDecimalToFiveBytes(decimal input)
        {
            // Применяем десятичную точку (2 знака после точки)
            ulong value = (ulong)(input * 100);

            // Проверяем, что число помещается в 5 байтов
            if (value > 0xFFFFFFFFFF)
                throw new OverflowException("Число не помещается в 5 байтов");

            // Преобразуем число в байты (8 байтов)
            byte[] fullBytes = BitConverter.GetBytes(value);

            // Создаем массив на 5 байтов
            byte[] resultBytes = new byte[5];

            // Копируем первые 5 байтов (исключая дополнительные 3 байт)
            Array.Copy(fullBytes, 0, resultBytes, 0, Math.Min(fullBytes.Length, resultBytes.Length));

            return resultBytes;
        }

        internal static byte[] ConvertDecimalToSixBytes(decimal input)
        {
            // Применяем десятичную точку (6 знаков после точки)
            ulong value = (ulong)(input * 1000000);

            // Проверяем, что число помещается в 6 байтов
            if (value > 0xFFFFFFFFFFFF)
                throw new OverflowException("Число не помещается в 6 байт");

            // Преобразуем число в байты (8 байтов)
            byte[] fullBytes = BitConverter.GetBytes(value);

            // Создаем массив на 6 байтов
            byte[] resultBytes = new byte[6];

            // Копируем первые 6 байтов (исключая дополнительные 2 байта)
            Array.Copy(fullBytes, 0, resultBytes, 0, Math.Min(fullBytes.Length, resultBytes.Length));

            return resultBytes;
        }

        internal static List<byte[]> Split(byte[] sourceArray, int chunkSize)
        {
            var chunks = new List<byte[]>();

            if (sourceArray.Length == 0)
                throw new Exception("Невозможно обработать нулевой массив данных");

            // The last chunk may be shorter: 10 bytes with chunkSize 4 give 4, 4, 2. A chunkSize
            // of zero or less gives no usable split.
            int totalChunks = (int)Math.Ceiling((double)sourceArray.Length / chunkSize);

            for (int i = 0; i < totalChunks; i++)
            {
                int startIndex = i * chunkSize;
                int length = Math.Min(chunkSize, sourceArray.Length - startIndex);

                byte[] chunk = new byte[length];
                Array.Copy(sourceArray, startIndex, chunk, 0, length);
                chunks.Add(chunk);
            }

            return chunks;
        }

        internal static byte ToByte(EnumPrinterFlags flags)
        {
            return (byte)flags;
        }

        public static (byte highBits, byte lowBits) GetHighAndLowBits(byte bt)
        {
            byte highBits = (byte)((bt >> 4) & 0x0F); //старшие 4 бита
            byte lowBits = (byte)(bt & 0x0F); //младшие 4 бита

            // The high nibble comes first; 0x3A gives highBits=3, lowBits=0xA.
            return (highBits, lowBits);
        }

    }
}
