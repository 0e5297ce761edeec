using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    /// <summary>
    /// Reply to FnGetCurrentSessionParams (FF40h): command code (2 bytes), error code, shift
    /// state, shift number (2 bytes) and receipt number in the shift (2 bytes).
    /// </summary>
    internal sealed class ShiftStatusResponse : IShiftStatusResponse
    {
        public byte ErrorCode { get; }
        public byte ShiftState { get; }
        public ushort ShiftNumber { get; }
        public ushort ReceiptNumber { get; }

        public ShiftStatusResponse(byte[] data)
        {
            if (data == null || data.Length < 8)
                throw new ArgumentException("FF40h: ожидается не менее 8 байт ответа.");

            ErrorCode = data[2];
            ShiftState = data[3];
            ShiftNumber = Extensions.ConvertToUshort(data, 4);
            ReceiptNumber = Extensions.ConvertToUshort(data, 6);
        }
    }
}
