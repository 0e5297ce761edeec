namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние документа
	/// </summary>
	public enum EnumDocumentStatusState {
		/// <summary>
		/// Документ не сформирован на какой-либо стадии (не обязательно ошибка, возможна отмена)
		/// </summary>
		Open = 1,
		/// <summary>
		/// Документ сформирован
		/// </summary>
		Close = 0,
	}
}
