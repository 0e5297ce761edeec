/*
 * Six taxation systems, numbered 0 to 5; serializers that honor EnumMember write the Russian label
 * instead of the member name.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumTaxationSystem
    {
        /// <summary>
        /// General is 0, so an unset field of this type defaults to it.
        /// </summary>
        [EnumMember(Value = "ОСН")]
        General = 0,

        [EnumMember(Value = "УСН доход")]
        SimpleIncome = 1,

        [EnumMember(Value = "УСН доход-расход")]
        SimpleIncomeMinusExpense = 2,

        [EnumMember(Value = "ЕНВД (отменена)")]
        SingleTaxOnImputedIncome = 3,

        [EnumMember(Value = "ЕСХН")]
        Agriculture = 4,

        [EnumMember(Value = "Патент")]
        Patent = 5
    }
}
