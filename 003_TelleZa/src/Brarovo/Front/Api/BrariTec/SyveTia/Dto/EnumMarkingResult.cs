/*
 * Five outcomes of checking a marking code, numbered 0 to 4; serializers that honor EnumMember
 * write the Russian text instead of the name.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumMarkingResult
    {
        [EnumMember(Value = "КМ проверен в ФН")]
        MarkingCodeChecked = 0,

        [EnumMember(Value = "КМ данного типа не подлежит проверки в ФН")]
        MarkingCodeNotSubjectToVerification = 1,

        /// <summary>
        /// This EnumMember text ends with a space, so the serialized string keeps that trailing
        /// space.
        /// </summary>
        [EnumMember(Value = "ФН не содержит ключ проверки кода проверки этого КМ ")]
        VerifyKeyNotContains = 2,

        [EnumMember(Value = "Проверка невозможна, отсутствуют идентификаторы применения GS1 91 и / или 92 или их формат неверный")]
        CheckingNotPossible = 3,

        [EnumMember(Value = "Проверка КМ в ФН невозможна по иной причине")]
        CheckingNotPossibleOther = 4
    }
}
