using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние устройства
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class DeviceInformation {
		/// <summary>
		/// Версия ФВУ ККТ
		/// </summary>
		[XmlAttribute(AttributeName = "VER")]
		public string Version { get; set; }
		/// <summary>
		/// Размер файла программы ФВУ ККТ
		/// </summary>
		[XmlAttribute(AttributeName = "SIZE")]
		public string Size { get; set; }
		/// <summary>
		/// Контрольная сумма файла программы ФВУ ККТ
		/// </summary>
		[XmlAttribute(AttributeName = "CRC32")]
		public string Crc32 { get; set; }
		/// <summary>
		/// Серийный номер ККТ
		/// </summary>
		[XmlAttribute(AttributeName = "SERIAL")]
		public string SerialNo { get; set; }
		/// <summary>
		/// MAC–адрес сетевого модуля ККТ
		/// </summary>
		[XmlAttribute(AttributeName = "MAC")]
		public string Mac { get; set; }
		/// <summary>
		/// Статус
		/// </summary>
		[XmlAttribute(AttributeName = "STS")]
		public string Status { get; set; }
	}
}
