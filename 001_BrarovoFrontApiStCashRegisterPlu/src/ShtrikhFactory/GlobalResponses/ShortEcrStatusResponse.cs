using System;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    /// <summary>
    /// Reply to GetShortEcrStatus (10h): error code, operator, flags (2 bytes), mode (low nibble,
    /// status in the high nibble), submode, operation count low byte, battery and supply voltages,
    /// reserved, key-update error code, operation count high byte, then the optional TPG
    /// temperature, previous mode, key-update status and last print result. The full-status
    /// replies derive from it and fill the shared fields themselves.
    /// </summary>
    internal class ShortEcrStatusResponse : IShortEcrStatusResponse
    {
        public byte ErrorCode { get; protected set; }
        public byte OperatorNumber { get; protected set; }
        public EnumKkmFlags Flags { get; protected set; }
        public EnumKktMode Mode { get; protected set; }
        public byte ModeHigh { get; protected set; }
        public EnumKktSubMode SubMode { get; protected set; }
        public ushort OperationCount { get; }
        public byte BackupBatteryVoltage { get; }
        public byte PowerSupplyVoltage { get; }
        public byte Reserved { get; }
        public byte KeyUpdateErrorCode { get; }
        public byte TemperatureTpg { get; }
        public EnumKktMode PreviousMode { get; }
        public IKeyUpdateStatus KeyUpdateStatus { get; }
        public EnumPrintResult? LastPrintResult { get; }

        protected ShortEcrStatusResponse() { }

        /// <param name="withoutCommandCode">true when data starts at the error code.</param>
        public ShortEcrStatusResponse(byte[] data, bool withoutCommandCode)
        {
            var i = withoutCommandCode ? 0 : 1;
            if (data == null || data.Length < i + 12)
                throw new ArgumentException($"10h: ожидается не менее {i + 12} байт ответа.");

            ErrorCode = data[i];
            OperatorNumber = data[i + 1];
            Flags = (EnumKkmFlags)Extensions.ConvertToUshort(data, i + 2);
            var (modeHigh, mode) = ShtrihHelper.GetHighAndLowBits(data[i + 4]);
            Mode = (EnumKktMode)mode;
            ModeHigh = modeHigh;
            SubMode = (EnumKktSubMode)data[i + 5];
            OperationCount = (ushort)(data[i + 6] | data[i + 11] << 8);
            BackupBatteryVoltage = data[i + 7];
            PowerSupplyVoltage = data[i + 8];
            Reserved = data[i + 9];
            KeyUpdateErrorCode = data[i + 10];
            if (data.Length > i + 12) TemperatureTpg = data[i + 12];
            if (data.Length > i + 13) PreviousMode = (EnumKktMode)(data[i + 13] & 0x0F);
            if (data.Length > i + 14) KeyUpdateStatus = new KeyUpdateStatus(data[i + 14]);
            if (data.Length > i + 15) LastPrintResult = (EnumPrintResult)data[i + 15];
        }
    }
}
