using System.Runtime.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Тип коррекции
	/// </summary>
	public enum EnumCorrectionType {
		/// <summary>
		/// самостоятельная
		/// </summary>
		[EnumMember(Value = "самостоятельная операция")]
		Independent = 0,
		/// <summary>
		/// по предписанию
		/// </summary>
		[EnumMember(Value = "операция по предписанию")]
		Prescribed = 1,
	}
}
