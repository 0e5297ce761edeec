/*
 * Full device status returned by IShtrihPrinter.GetFullEcrStatus. It extends the short status with
 * software and fiscal software versions, builds and dates, hall, port and document numbers, and
 * device date and time. It also adds serial numbers, shift and registration counters, and Inn.
 * Date and Time are split into a DateTime and a TimeSpan, and the serial number has a separate
 * high part in SerialNumberHigh.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    interface IFullEcrStatusResponse : IShortEcrStatusResponse
    {
        String SoftwareVersion { get; }
        UInt16 SoftwareBuild { get; } 
        DateTime SoftwareDate { get; }
        Byte HallNumber { get; }
        UInt16 DocumentNumber { get; }
        Byte Port { get; }
        String FiscalSoftwareVersion { get; }
        UInt16 FiscalSoftwareBuild { get; } 
        DateTime FiscalSoftwareDate { get; }
        DateTime Date { get; }
        TimeSpan Time { get; }
        UInt32 SerialNumber { get; }
        UInt16 LastShiftNumber { get; }
        Byte RegistrationCount { get; }
        Byte RemainingRegistrationCount { get; }
        String Inn { get; }
        UInt16 SerialNumberHigh { get; }
    }
}
