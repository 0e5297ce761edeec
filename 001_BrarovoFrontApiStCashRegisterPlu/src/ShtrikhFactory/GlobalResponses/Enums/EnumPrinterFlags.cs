/*
 * Bit flags passed to the print, scroll and QR calls; for example, ReceiptTape | ControlTape gives
 * 0x03. Bits 0x10 and 0x20 have no names.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    [Flags]
    public enum EnumPrinterFlags : byte
    {
        ControlTape = 0x01,
        ReceiptTape = 0x02,
        BackingDocument = 0x04,
        SlipCheck = 0x08,
        LineFeed = 0x40,
        DelayedPrint = 0x80
    }
}
