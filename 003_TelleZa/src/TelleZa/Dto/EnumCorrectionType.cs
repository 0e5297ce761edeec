using System.Runtime.Serialization;

namespace TelleZa.Dto {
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
