/*
 * Short device status returned by IShtrihPrinter.GetShortEcrStatus, and also the base of the full
 * status. It carries the operator, flags, mode and submode, voltages, temperature and key-update
 * data. PreviousMode reuses EnumKktMode, and LastPrintResult is nullable, so it may hold no value.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    interface IShortEcrStatusResponse
    {
        Byte ErrorCode { get; }
        Byte OperatorNumber { get; }
        Enums.EnumKkmFlags Flags { get; }
        Enums.EnumKktMode Mode { get; }
        Enums.EnumKktSubMode SubMode { get; }
        UInt16 OperationCount { get; }
        Byte BackupBatteryVoltage { get; }
        Byte PowerSupplyVoltage { get; }
        Byte Reserved { get; }
        Byte KeyUpdateErrorCode { get; }
        Byte TemperatureTpg { get; }
        Enums.EnumKktMode  PreviousMode { get; }
        IKeyUpdateStatus KeyUpdateStatus { get; }
        Enums.EnumPrintResult? LastPrintResult { get; }
    }
}
