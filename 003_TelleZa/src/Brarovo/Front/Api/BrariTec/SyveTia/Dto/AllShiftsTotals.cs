using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние счетчиков смен
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class AllShiftsTotals:ShiftTotals {
		/// <summary>
		/// Номер смены, или -1, если открытых смен нет
		/// </summary>
		[XmlAttribute(AttributeName = "GT")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Shift { get; set; }
	}
}
