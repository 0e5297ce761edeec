/*
 * Current shift reply from GetFnGetCurrentSessionParams; ShiftState is a raw byte, not
 * EnumShiftState.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    interface IShiftStatusResponse
    {
        Byte ErrorCode { get; }
        Byte ShiftState { get; }
        UInt16 ShiftNumber { get; }
        UInt16 ReceiptNumber { get; }
    }
}
