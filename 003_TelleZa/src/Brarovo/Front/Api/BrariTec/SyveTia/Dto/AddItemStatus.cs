using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Информация о строках чека
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class AddItemStatus {
		/// <summary>
		/// Сумма порции (+ игнорируем +/-) - знака в номере добавленной позиции
		/// </summary>
		[XmlAttribute(AttributeName = "TOTAL")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Total { get; set; }
		/// <summary>
		/// Округление
		/// </summary>
		[XmlAttribute(AttributeName = "ROUND")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Round { get; set; }
		/// <summary>
		/// Скидка
		/// </summary>
		[XmlAttribute(AttributeName = "OFF")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Off { get; set; }
		/// <summary>
		/// Номер добавленной позиции
		/// </summary>
		[XmlAttribute(AttributeName = "ITEMS")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Items { get; set; }
	}
}
