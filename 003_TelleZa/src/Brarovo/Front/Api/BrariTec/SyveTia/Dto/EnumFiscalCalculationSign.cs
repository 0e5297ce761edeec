/*
 * Four fiscal calculation kinds, numbered 1 to 4; serializers that honor EnumMember write the
 * Russian text instead of the member name.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumFiscalCalculationSign
    {
        [EnumMember(Value = "приход")]
        Income = 1,

        [EnumMember(Value = "возврат прихода")]
        ReturnIncome = 2,

        [EnumMember(Value = "расход")]
        Expense = 3,

        [EnumMember(Value = "возврат расхода")]
        ReturnExpense = 4
    }
}
