/*
 * Bit flags for rolls, sensors, head levers, covers and the cash drawer, packed into 16 bits.
 * Several can be set at once, None means no bit is set, and bits 0x0004–0x0020 have no names.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    [Flags]
    public enum EnumKkmFlags : UInt16
    {
        None = 0,
        OperationJournalRoll = 0x0001,
        ReceiptRoll = 0x0002,
        OperationJournalSensor = 0x0040,
        ReceiptSensor = 0x0080,
        OperationJournalHeadLever = 0x0100,
        ReceiptHeadLever = 0x0200,
        KktCover = 0x0400,
        CashDrawer = 0x800,
        OperationJournalCover = 0x1000
    }
}
