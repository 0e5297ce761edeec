/*
 * Kinds of marking code, sorted by check-code length (88, 44 or 4 characters) and by whether the
 * code is subject to local checking. Each value has Russian display text in its EnumMember value.
 * Values 0–5 are consecutive.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumMarkingCodeType
    {
        [EnumMember(Value = "Тип кода маркировки не идентифицирован")]
        NotIdentified = 0,
        
        [EnumMember(Value = "Короткий код маркировки")]
        ShortCode = 1,
        
        [EnumMember(Value = "КМ с кодом проверки длиной 88 символов, подлежащий проверке в ФН")]
        Code88CheckedInFn = 2,
        
        [EnumMember(Value = "КМ с кодом проверки длиной 44 символа, не подлежащий проверке в ФН")]
        Code44NotCheckedInFn = 3,
        
        [EnumMember(Value = "КМ с кодом проверки длиной 44 символа, подлежащий проверке в ФН")]
        Code44CheckedInFn = 4,
        
        [EnumMember(Value = "КМ с кодом проверки длиной 4 символа, не подлежащий проверке в ФН")]
        Code4NotCheckedInFn = 5,
        
        /// <summary>
        /// 255 is the top byte value and sits apart from the consecutive codes 0–5.
        /// </summary>
        [EnumMember(Value = "Неизвестный тип кода маркировки")]
        Unknown = 255
    }
}
