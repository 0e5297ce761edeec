using System;
using System.Collections.Generic;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    /// <summary>
    /// Parsed reply to a marking-code check; the enum fields fall back to Unknown (255) for codes
    /// they do not list.
    /// </summary>
    interface ICheckMarkingCodeStatus
    {
        /// <summary>
        /// Код ошибки
        /// </summary>
        Byte ErrorCode { get; }

        /// <summary>
        /// Статус локальной проверки кода маркировки
        /// </summary>
        EnumLocalCheckStatus EnumLocalCheckStatus { get; }

        /// <summary>
        /// Причина неуспешного проверки кода маркировки
        /// </summary>
        EnumLocalCheckFailureReason EnumLocalCheckFailureReason { get; }

        /// <summary>
        /// Тип кода маркировки
        /// </summary>
        EnumMarkingCodeType EnumMarkingCodeType { get; }

        /// <summary>
        /// Длина блока остальных параметров
        /// </summary>
        Byte AdditionalParametersLength { get; }

        /// <summary>
        /// Код результата выполнения запроса проверки в интернет магазине
        /// </summary>
        EnumOnlineCheckResponseCode EnumOnlineCheckResponseCode { get; }

        /// <summary>
        /// Результат выполнения команды проверки кода маркировки
        /// </summary>
        EnumMarkingCodeCheckResult? MarkingCodeCheckResult { get; }

        /// <summary>
        /// Список TLV-структур, каждая из которых начинается с 2-х байт тэга и 2-х байт длины
        /// </summary>
        Dictionary<UInt16, Byte[]> TlvList { get; }

        string ToString();
    }
}
