/*
 * Result of checking a marking code locally, with Russian display text in each EnumMember value.
 * The numbering skips 2, so CheckedPositive is 3 and not the next integer after CheckedNegative.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumLocalCheckStatus
    {
        [EnumMember(Value = "КМ не проверен в ФН")]
        NotChecked = 0,
        
        [EnumMember(Value = "КМ проверен в ФН с отрицательным результатом")]
        CheckedNegative = 1,
        
        [EnumMember(Value = "КМ проверен в ФН с положительным результатом")]
        CheckedPositive = 3,
        
        [EnumMember(Value = "Неизвестный статус проверки")]
        Unknown = 255
    }
}
