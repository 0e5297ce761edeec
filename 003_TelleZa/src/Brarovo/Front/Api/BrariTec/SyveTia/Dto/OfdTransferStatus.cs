using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние передачи данных в ОФД
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class OfdTransferStatus {
		/// <summary>
		/// Номер ФН, для которого запрашивается состояние передачи
		/// </summary>
		[XmlAttribute(AttributeName = "FN")]
		public string Fn { get; set; }
		/// <summary>
		/// Количество ФД, не переданных в ОФД на текущий момент.
		/// </summary>
		[XmlAttribute(AttributeName = "COUNT")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Count { get; set; }
		/// <summary>
		/// Номер первого ФД, не переданного в ОФД
		/// </summary>
		[XmlAttribute(AttributeName = "FIRST")]
		[System.ComponentModel.DefaultValue(-1)]
		public int First { get; set; }
		/// <summary>
		/// Дата формирования первого из не переданных ФД. Данная составляющая объекта присутствует только, если Count> 0.
		/// </summary>
		[XmlAttribute(AttributeName = "DATE")]
		public string Date { get; set; }
		/// <summary>
		/// Время формирования первого из непереданных ФД. Данная составляющая присутствует только, если Count> 0
		/// </summary>
		[XmlAttribute(AttributeName = "TIME")]
		public string Time { get; set; }
	}
}
