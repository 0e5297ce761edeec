using System.Runtime.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Признак расчёта (устаревшее, для совместимости)
	/// </summary>
	public enum EnumCorrectionCalculationSign {
		/// <summary>
		/// коррекция прихода
		/// </summary>
		[EnumMember(Value = "коррекция прихода")]
		Income = 1,
		/// <summary>
		/// коррекция возврата прихода
		/// </summary>
		[EnumMember(Value = "коррекция возврата прихода")]
		ReturnIncome = 2,
		/// <summary>
		/// коррекция расхода
		/// </summary>
		[EnumMember(Value = "коррекция расхода")]
		Expense = 3,
		/// <summary>
		/// коррекция возврата расхода
		/// </summary>
		[EnumMember(Value = "коррекция возврата расхода")]
		ReturnExpense = 4,
	}
}
