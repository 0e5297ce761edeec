using System;
using System.Linq;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    /// <summary>
    /// Reply to GetFnStatus (FF01h): command code (2 bytes), error code, life phase, current
    /// document, document data, shift state, warning flags, date and time (DD MM YY hh mm), FN
    /// number (16 ASCII characters) and the last fiscal document number (4 bytes).
    /// </summary>
    internal sealed class FnStatusResponse : IFnStatusResponse
    {
        public byte ErrorCode { get; }
        public EnumLifePhaseState LifePhaseState { get; }
        public EnumCurrentDocument CurrentDocument { get; }
        public EnumDocumentDataState DocumentDataState { get; }
        public EnumShiftState EnumShiftState { get; }
        public byte WarningFlags { get; }
        public DateTime DateTime { get; }
        public string FnNumber { get; }
        public uint LastFdNumber { get; }

        public FnStatusResponse(byte[] data)
        {
            if (data == null || data.Length < 33)
                throw new ArgumentException("FF01h: ожидается не менее 33 байт ответа.");

            ErrorCode = data[2];
            LifePhaseState = (EnumLifePhaseState)data[3];
            CurrentDocument = (EnumCurrentDocument)data[4];
            DocumentDataState = (EnumDocumentDataState)data[5];
            EnumShiftState = (EnumShiftState)data[6];
            WarningFlags = data[7];
            DateTime = Extensions.ParseDateTime(data, 8);
            FnNumber = Extensions.DeviceEncoding.GetString(data.Skip(13).Take(16).ToArray()).TrimEnd('\0', ' ');
            LastFdNumber = BitConverter.ToUInt32(data, 29);
        }
    }
}
