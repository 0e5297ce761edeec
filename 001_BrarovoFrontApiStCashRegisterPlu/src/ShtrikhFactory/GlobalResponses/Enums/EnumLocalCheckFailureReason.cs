/*
 * Reasons a marking code could not be checked locally, each with Russian display text in its
 * EnumMember value. ICheckMarkingCodeStatus exposes this type. Values 0–4 are consecutive reply
 * codes.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumLocalCheckFailureReason
    {
        [EnumMember(Value = "КМ проверен в ФН")]
        CheckedInFn = 0,
        
        [EnumMember(Value = "КМ данного типа не подлежит проверке в ФН")]
        NotSubjectToCheck = 1,
        
        [EnumMember(Value = "ФН не содержит ключ проверки кода проверки этого КМ")]
        NoVerificationKey = 2,
        
        [EnumMember(Value = "Проверка невозможна из-за отсутствия идентификаторов GS1 91 и/или 92 или их неверного формата")]
        InvalidGs1Identifiers = 3,
        
        [EnumMember(Value = "Проверка КМ в ФН невозможна по иной причине")]
        OtherReason = 4,
        
        /// <summary>
        /// 255 is the largest byte value, kept well apart from the codes 0–4.
        /// </summary>
        [EnumMember(Value = "Неизвестная причина")]
        Unknown = 255
    }
}
