namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Способ подключения
	/// </summary>
	public enum EnumConnectionType {
		/// <summary>
		/// COM32 через TCP/IP
		/// </summary>
		Lan = 0,
		/// <summary>
		/// через локальный порт (127.0.0.1)
		/// </summary>
		LanLocal = 1,
		/// <summary>
		/// USB или Rs
		/// </summary>
		RsUsb = 2,
	}
}
