/*
 * Parses the device's reply to a marking-code check into typed fields: a fixed header of error
 * code, local check status, failure reason, code type and additional-parameter length N, followed
 * by N bytes holding the online response code, the check result and N-2 bytes of tag-length-value
 * records. Each status byte is kept raw in a private field and also mapped to an enum by a static
 * switch helper, with unlisted values becoming Unknown. The TLV bytes are split into a dictionary
 * keyed by tag. ToString renders every field for logging, with the raw hex byte beside each mapped
 * value.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    internal sealed class CheckMarkingCodeStatus : ICheckMarkingCodeStatus
    {
        public byte ErrorCode { get; }
        public EnumLocalCheckStatus EnumLocalCheckStatus { get; }
        public EnumLocalCheckFailureReason EnumLocalCheckFailureReason { get; }
        public EnumMarkingCodeType EnumMarkingCodeType { get; }
        /// <summary>
        /// N counts the bytes after offset 4: the online response code, the check result byte and
        /// the TLV block, so a complete reply is 5 + N bytes long.
        /// </summary>
        public byte AdditionalParametersLength { get; }
        public EnumOnlineCheckResponseCode EnumOnlineCheckResponseCode { get; }
        public EnumMarkingCodeCheckResult? MarkingCodeCheckResult { get; }
        /// <summary>
        /// Keyed by the two-byte tag; when a tag repeats, the later record overwrites the earlier
        /// one because values are stored by indexer assignment.
        /// </summary>
        public Dictionary<UInt16, byte[]> TlvList { get; }

        /// <summary>
        /// Raw bytes are kept beside the mapped enums so ToString can show the original value even
        /// when the mapping yields Unknown.
        /// </summary>
        private readonly byte _localCheckStatus;
        private readonly byte _localCheckFailureReason;
        private readonly byte _markingCodeType;
        private readonly byte _onlineCheckResponseCode;
        private readonly byte? _markingCodeCheckResult;
        private byte[] _tlvList;


 

        public CheckMarkingCodeStatus(byte[] data)
        {
            // Seven bytes is the smallest reply that carries every fixed field up to the check
            // result at offset 6; a null or shorter array fails before any parsing.
            if (data == null || data.Length < 7)
            {
                throw new ArgumentException("Длина данных должна быть не менее 7 байт (1 байт кода ошибки + 6 байт результата проверки).");
            }

            ErrorCode = data[0];

            _localCheckStatus = data[1];
            EnumLocalCheckStatus = GetLocalCheckStatusEnum(_localCheckStatus);


            _localCheckFailureReason = data[2];
            EnumLocalCheckFailureReason = GetLocalCheckFailureReasonEnum(_localCheckFailureReason);

                
            _markingCodeType = data[3];
            EnumMarkingCodeType = GetMarkingCodeTypeEnum(_markingCodeType);


            AdditionalParametersLength = data[4];


            _onlineCheckResponseCode = data[5];
            EnumOnlineCheckResponseCode = GetOnlineCheckResponseCodeEnum(_onlineCheckResponseCode);


            _markingCodeCheckResult = (data.Length > 6) ? data[6] : (byte?)null;
            MarkingCodeCheckResult = _markingCodeCheckResult == null ? (EnumMarkingCodeCheckResult?)null : GetMarkingCodeCheckResultEnum(_markingCodeCheckResult.Value);


            // The TLV block starts at offset 7 and is N-2 bytes long, since two of the N counted
            // bytes are the online code and the check result. Example: N = 10 copies bytes 7..14
            // (eight bytes), and the reply must be 15 bytes. Array.Copy throws ArgumentException
            // if the array ends before those bytes.
            if (data.Length > 7 && AdditionalParametersLength > 1)
            {
                _tlvList = new byte[AdditionalParametersLength - 2];
                Array.Copy(data, 7, _tlvList, 0, AdditionalParametersLength - 2);
            }
            else
            {
                _tlvList = Array.Empty<byte>();
            }

            TlvList = new();
            // Each record is a two-byte tag, a two-byte length L and L value bytes, and i advances
            // by 4 + L per record. Example: an 8-byte block holding one record with L = 4 moves i
            // from 0 to 4 to 8, and the loop ends. A record whose header or value runs past the
            // block end throws IndexOutOfRangeException.
            var i = 0;
            while (_tlvList.Length > i)
            {
                var TAG = Extensions.ConvertToUshort(new byte[] { _tlvList[i], _tlvList[i+1] });
                var LENGTH = Extensions.ConvertToUshort(new byte[] { _tlvList[i+2], _tlvList[i+3] });

                i+=4;

                var value = new List<byte>();
                for (var j = i; j < i + LENGTH; j++)
                {                    
                    value.Add(_tlvList[j]);
                }
                i+=LENGTH;

                TlvList[TAG] = value.ToArray();
            }

            // The total-length check runs after the TLV parse, so a reply of the wrong size fails
            // here even when the parse succeeded; with N = 2 the only accepted length is 7.
            if (data.Length != 5 + AdditionalParametersLength)
            {
                throw new ArgumentException($"Некорректная длина данных. Ожидается {5 + AdditionalParametersLength} байт, получено {data.Length} байт.");
            }

        }

        /// <summary>
        /// Code 0x02 has no case and maps to Unknown, along with every other unlisted byte.
        /// </summary>
        private static EnumLocalCheckStatus GetLocalCheckStatusEnum(byte value)
        {
            return value switch
            {
                0x00 => EnumLocalCheckStatus.NotChecked,
                0x01 => EnumLocalCheckStatus.CheckedNegative,
                0x03 => EnumLocalCheckStatus.CheckedPositive,
                _ => EnumLocalCheckStatus.Unknown
            };
        }

        private static EnumLocalCheckFailureReason GetLocalCheckFailureReasonEnum(byte value)
        {
            return value switch
            {
                0x00 => EnumLocalCheckFailureReason.CheckedInFn,
                0x01 => EnumLocalCheckFailureReason.NotSubjectToCheck,
                0x02 => EnumLocalCheckFailureReason.NoVerificationKey,
                0x03 => EnumLocalCheckFailureReason.InvalidGs1Identifiers,
                0x04 => EnumLocalCheckFailureReason.OtherReason,
                _ => EnumLocalCheckFailureReason.Unknown
            };
        }

        private static EnumMarkingCodeType GetMarkingCodeTypeEnum(byte value)
        {
            return value switch
            {
                0x00 => EnumMarkingCodeType.NotIdentified,
                0x01 => EnumMarkingCodeType.ShortCode,
                0x02 => EnumMarkingCodeType.Code88CheckedInFn,
                0x03 => EnumMarkingCodeType.Code44NotCheckedInFn,
                0x04 => EnumMarkingCodeType.Code44CheckedInFn,
                0x05 => EnumMarkingCodeType.Code4NotCheckedInFn,
                _ => EnumMarkingCodeType.Unknown
            };
        }

        private static EnumOnlineCheckResponseCode GetOnlineCheckResponseCodeEnum(byte value)
        {
            return value switch
            {
                0x00 => EnumOnlineCheckResponseCode.Success,
                0x01 => EnumOnlineCheckResponseCode.InvalidFiscalSign,
                0x02 => EnumOnlineCheckResponseCode.InvalidResponseFormat,
                0x03 => EnumOnlineCheckResponseCode.InvalidRequestNumber,
                0x04 => EnumOnlineCheckResponseCode.InvalidFnNumber,
                0x05 => EnumOnlineCheckResponseCode.InvalidCrc,
                0x07 => EnumOnlineCheckResponseCode.InvalidResponseLength,
                0x20 => EnumOnlineCheckResponseCode.ServerError,
                _ => EnumOnlineCheckResponseCode.Unknown
            };
        }

        /// <summary>
        /// Cases are not in numeric order (0x05, 0x07 and 0x0f come after 0x13); the order has no
        /// effect because each case matches one exact byte.
        /// </summary>
        private static EnumMarkingCodeCheckResult GetMarkingCodeCheckResultEnum(byte value)
        {
            return value switch
            {
                0x00 => EnumMarkingCodeCheckResult.NotCheckedOismNotChecked,
                0x01 => EnumMarkingCodeCheckResult.CheckedNegativeOismNotChecked,
                0x03 => EnumMarkingCodeCheckResult.CheckedPositiveOismNotChecked,
                0x10 => EnumMarkingCodeCheckResult.NotCheckedOismNotCheckedAutonomous,
                0x11 => EnumMarkingCodeCheckResult.CheckedNegativeOismNotCheckedAutonomous,
                0x13 => EnumMarkingCodeCheckResult.CheckedPositiveOismNotCheckedAutonomous,
                0x05 => EnumMarkingCodeCheckResult.CheckedNegativeOismInvalid,
                0x07 => EnumMarkingCodeCheckResult.CheckedPositiveOismInvalid,
                0x0f => EnumMarkingCodeCheckResult.CheckedPositiveOismValid,
                _ => EnumMarkingCodeCheckResult.Unknown
            };
        }

        /// <summary>
        /// Builds multi-line text with one line per fixed field, showing the mapped value and its
        /// raw byte in two-digit hex. Only when TLV records exist does it add a header and one line
        /// per record, sorted by ascending tag. Tags print in decimal and values as
        /// hyphen-separated hex; for example, bytes 1 and 10 print as 01-0A.
        /// </summary>
        public override string ToString()
        {
            var result = $"CheckMarkingCodeStatus:\n" +
                $"  ErrorCode: 0x{ErrorCode:X2}\n" +
                $"  Результат проверки КМ (Tag 2004): {EnumLocalCheckStatus.GetEnumMemberValue()} (0x{_localCheckStatus:X2})\n" +
                $"  Результат локальной проверки: {EnumLocalCheckFailureReason.GetEnumMemberValue()} (0x{_localCheckFailureReason:X2})\n" +
                $"  Тип кода маркировки (Tag 2100): {EnumMarkingCodeType.GetEnumMemberValue()} (0x{_markingCodeType:X2})\n" +
                $"  Длина доп параметров: {AdditionalParametersLength}\n" +
                $"  Результат онлайн провекри: {EnumOnlineCheckResponseCode.GetEnumMemberValue()} (0x{_onlineCheckResponseCode:X2})\n" +
                $"  Результат проверки сведений о товаре (Tag 2106): {(MarkingCodeCheckResult.HasValue ? MarkingCodeCheckResult.GetEnumMemberValue() : "N/A")} (0x{(_markingCodeCheckResult.HasValue ? _markingCodeCheckResult.Value.ToString("X2") : "N/A")})\n";

            if (!TlvList.Any()) return result;

            result += "  Add. tags  |  Пакет\n";

            return TlvList.OrderBy(x => x.Key).Aggregate(result, (current, item) => current + $"       {item.Key}  |  {BitConverter.ToString(item.Value)}\n");
        }
    }
}
