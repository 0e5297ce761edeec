/*
 * Decodes a full ECR status reply into firmware, fiscal-module, date/time, serial, shift,
 * registration and INN fields, and also sets the error code, operator, flags and mode values
 * inherited from ShortEcrStatusResponse. The constructor walks the buffer once with a running
 * index, so each field's offset depends on the widths of all fields before it. The 48-byte form
 * ends right after the INN, while the 50 and 51 byte forms also carry SerialNumberHigh.
 */
using System;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.R2Electro;

internal class R2FullEcrStatusResponse : ShortEcrStatusResponse, IFullEcrStatusResponse
{
    public string SoftwareVersion { get; }
    public ushort SoftwareBuild { get; }
    public DateTime SoftwareDate { get; }
    public byte HallNumber { get; }
    public ushort DocumentNumber { get; }
    public byte Port { get; }
    public string FiscalSoftwareVersion { get; }
    public ushort FiscalSoftwareBuild { get; }
    public DateTime FiscalSoftwareDate { get; }
    public DateTime Date { get; }
    public TimeSpan Time { get; }
    public uint SerialNumber { get; }
    public ushort LastShiftNumber { get; }
    public byte RegistrationCount { get; }
    public byte RemainingRegistrationCount { get; }
    public string Inn { get; }
    public ushort SerialNumberHigh { get; }

    /// <summary>
    /// Any length other than 48, 50 or 51 is rejected before parsing, so the fixed reads up to
    /// offset 47 cannot run past the buffer.
    /// </summary>
    public R2FullEcrStatusResponse(byte[] data)
    {
        // Длина ответа по документации: 48 байт (до ФФД 1.05), 50 и 51 байт (ФФД 1.05)
        if (data == null || (data.Length != 48 && data.Length != 50 && data.Length != 51))
            throw new ArgumentException("Data length must be 48, 50, or 51 bytes.");

        // Byte 0 is never read, so every field offset below counts from 1.
        var index = 1; // Skip result code

        ErrorCode = data[index];
        index += 1;

        OperatorNumber = data[index];
        index += 1;

        // Each of the two bytes becomes one character, and the two are joined with a dot.
        SoftwareVersion = $"{(char)data[index]}.{(char)data[index + 1]}";
        index += 2;

        SoftwareBuild = Extensions.ConvertToUshort(data, index);
        index += 2;

        SoftwareDate = Extensions.ParseDate(data, index);
        index += 3;

        HallNumber = data[index];
        index += 1;

        DocumentNumber = Extensions.ConvertToUshort(data, index);
        index += 2;

        Flags = (EnumKkmFlags)Extensions.ConvertToUshort(data, index);
        index += 2;

        // The low nibble is the mode and the high nibble is ModeHigh.
        var res = ShtrihHelper.GetHighAndLowBits(data[index]);
        var modeByteLow = res.lowBits;
        var modeByteHigh = res.highBits;
        // For a mode byte of 0x24 this gives Mode 4 and ModeHigh 2.
        Mode = (EnumKktMode)modeByteLow;
        ModeHigh = modeByteHigh;

        index += 1;

        SubMode = (EnumKktSubMode)data[index];
        index += 1;

        Port = data[index];
        index += 1;

        FiscalSoftwareVersion = $"{(char)data[index]}.{(char)data[index + 1]}";
        index += 2;

        FiscalSoftwareBuild = Extensions.ConvertToUshort(data, index);
        index += 2;

        FiscalSoftwareDate = Extensions.ParseDate(data, index);
        index += 3;

        Date = Extensions.ParseDate(data, index);
        index += 3;

        Time = Extensions.ParseTime(data, index);
        index += 3;

        // The serial number is little-endian like the other multi-byte fields.
        SerialNumber = BitConverter.ToUInt32(data, index);
        index += 4;

        // The index is 35 here, because the serial number occupied offsets 31 to 34.
        index += 1; // FM > 0

        LastShiftNumber = Extensions.ConvertToUshort(data, index);
        index += 2;

        RegistrationCount = data[index];
        index += 1;

        RemainingRegistrationCount = data[index];
        index += 1;

        // The index is 40 here, so the INN field starts at offset 42.
        index += 2; // SignificanceAttribute

        var innBytes = new byte[8];
        // The INN field takes 6 bytes; its first 5 little-endian bytes hold any 12-digit INN.
        // SerialNumberHigh follows it in the 50 and 51 byte forms only.
        Array.Copy(data, index, innBytes, 0, 5);
        // The upper three bytes of innBytes stay zero, so the value fits in 40 bits and ToString
        // yields plain digits without leading zeros.
        Inn = BitConverter.ToUInt64(innBytes, 0).ToString(); // преобразование в число и затем в строку
        // The sixth INN byte is skipped unread, which leaves the index at 48, the exact length of
        // the short form.
        index += 6;

        // With 48 bytes SerialNumberHigh is 0; with 50 or 51 bytes it is read from offsets 48 and
        // 49, and the last byte of the 51-byte form is not read.
        SerialNumberHigh = data.Length > index ? Extensions.ConvertToUshort(data, index) : (ushort)0;
    }
}
