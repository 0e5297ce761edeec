using System;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.PosCenter
{
    /// <summary>
    /// Ответ на команду FullEcrStatus (0x3F) для PosCenter.
    /// Данный ответ расширен относительно стандартного и включает дополнительные поля.
    /// </summary>
    internal sealed class PosCenterFullEcrStatusResponse : ShortEcrStatusResponse, IFullEcrStatusResponse
    {
        /// <summary>
        /// Версия ПО ККМ.
        /// </summary>
        public string SoftwareVersion { get; }

        /// <summary>
        /// Сборка ПО ККМ.
        /// </summary>
        public ushort SoftwareBuild { get; }

        /// <summary>
        /// Дата ПО ККМ.
        /// </summary>
        public DateTime SoftwareDate { get; }

        /// <summary>
        /// Зал.
        /// </summary>
        public byte HallNumber { get; }

        /// <summary>
        /// Порядковый номер документа.
        /// </summary>
        public ushort DocumentNumber { get; }

        /// <summary>
        /// Порт.
        /// </summary>
        public byte Port { get; }

        /// <summary>
        /// Версия ФП.
        /// </summary>
        public string FiscalSoftwareVersion { get; }

        /// <summary>
        /// Сборка ФП.
        /// </summary>
        public ushort FiscalSoftwareBuild { get; }

        /// <summary>
        /// Дата ФП.
        /// </summary>
        public DateTime FiscalSoftwareDate { get; }

        /// <summary>
        /// Дата текущая.
        /// </summary>
        public DateTime Date { get; }

        /// <summary>
        /// Время текущее.
        /// </summary>
        public TimeSpan Time { get; }

        /// <summary>
        /// Заводской номер – 4 байта.
        /// </summary>
        public uint SerialNumber { get; }

        /// <summary>
        /// Номер последней закрытой смены.
        /// </summary>
        public ushort LastShiftNumber { get; }

        /// <summary>
        /// Количество перерегистраций.
        /// </summary>
        public byte RegistrationCount { get; }

        /// <summary>
        /// Количество оставшихся перерегистраций.
        /// </summary>
        public byte RemainingRegistrationCount { get; }

        /// <summary>
        /// ИНН.
        /// </summary>
        public string Inn { get; }

        /// <summary>
        /// Заводской номер (старшие байты) - 2 байта.
        /// </summary>
        public ushort SerialNumberHigh { get; }

        /// <summary>
        /// Конструктор ответа.
        /// </summary>
        /// <param name="data">Массив байт ответа.</param>
        public PosCenterFullEcrStatusResponse(byte[] data)
        {
            // Only 48, 50 or 51 bytes are accepted; every other length, and null, throws before
            // any parsing. The INN ends at index 47, so 48 bytes is the minimum; the longer forms
            // add the serial number's upper part at indexes 48–49.
            if (data == null || (data.Length != 48 && data.Length != 50 && data.Length != 51))
            {
                throw new ArgumentException("Data length must be 48, 50, or 51 bytes.");
            }

            // Byte 0 is never read; parsing starts at index 1, so all offsets below are absolute
            // indexes into data.
            var offset = 1;

            ErrorCode = data[offset];
            offset++;

            OperatorNumber = data[offset];
            offset++;

            SoftwareVersion = $"{(char)data[offset]}.{(char)data[offset + 1]}";
            offset += 2;

            SoftwareBuild = Extensions.ConvertToUshort(data, offset);
            offset += 2;

            SoftwareDate = Extensions.ParseDate(data, offset);
            offset += 3;

            HallNumber = data[offset];
            offset++;

            DocumentNumber = Extensions.ConvertToUshort(data, offset);
            offset += 2;

            Flags = (EnumKkmFlags)Extensions.ConvertToUshort(data, offset);
            offset += 2;

            // Both values come from the single byte at index 15, and only one byte is consumed for
            // them.
            var (modeHigh, mode) = ShtrihHelper.GetHighAndLowBits(data[offset]);

            Mode = (EnumKktMode) mode;
            ModeHigh = modeHigh;
            offset++;

            SubMode = (EnumKktSubMode)data[offset];
            offset++;

            Port = data[offset];
            offset++;

            // Each half of the version is a raw byte cast to char, so bytes '1' and '2' give
            // "1.2".
            FiscalSoftwareVersion = $"{(char)data[offset]}.{(char)data[offset + 1]}";
            offset += 2;

            FiscalSoftwareBuild = Extensions.ConvertToUshort(data, offset);
            offset += 2;

            FiscalSoftwareDate = Extensions.ParseDate(data, offset);
            offset += 3;

            Date = Extensions.ParseDate(data, offset);
            offset += 3;

            Time = Extensions.ParseTime(data, offset);
            offset += 3;

            // The serial number is read little-endian from indexes 31–34, so bytes 03 02 01 00 give
            // 0x00010203 = 66051.
            SerialNumber = BitConverter.ToUInt32(data, offset);
            offset += 4;

            // Index 35 is skipped and not exposed.
            offset += 1; //85 (U1) Внутренний

            LastShiftNumber = Extensions.ConvertToUshort(data, offset);
            offset += 2;

            RegistrationCount = data[offset];
            offset++;

            RemainingRegistrationCount = data[offset];
            offset++;

            // Indexes 40–41 are skipped; they are not parsed into any property.
            offset += 2; // 93 (U2) - количество перегистраций после блокировки

            // The INN field takes six bytes from index 42; its first five, which hold any 12-digit
            // INN, are padded with three zeros into a 64-bit value.
            // BitConverter follows host byte order, so on a little-endian host the first byte is
            // the lowest: 01 00 00 00 00 gives "1". The result is the decimal text, with no
            // leading zeros.
            Inn = BitConverter.ToUInt64(new byte[] { data[offset], data[offset + 1], data[offset + 2], data[offset + 3], data[offset + 4], 0, 0, 0}, 0).ToString();
            // The offset advances past the whole field, so the next field starts at index 48.
            offset += 6;

            SerialNumberHigh = data.Length > offset ? Extensions.ConvertToUshort(data, offset) : (ushort)0;
        }
    }
}
