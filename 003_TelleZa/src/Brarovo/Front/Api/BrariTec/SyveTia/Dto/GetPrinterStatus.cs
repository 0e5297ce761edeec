using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
	/// <summary>
	/// Настройки печатающего устройства (GET PRINTER)
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class GetPrinterStatus
	{
		/// <summary>
		/// Модель принтера
		/// </summary>
		[XmlAttribute(AttributeName = "PRINTER")]
		public string Printer { get; set; }
		/// <summary>
		/// Скорость обмена с принтером
		/// </summary>
		[XmlAttribute(AttributeName = "BAUDRATE")]
		public string Baudrate { get; set; }
		/// <summary>
		/// Ширина бумаги, мм (80 или 57)
		/// </summary>
		[XmlAttribute(AttributeName = "PAPER")]
		public int Paper { get; set; }
		/// <summary>
		/// Шрифт (0 или 1)
		/// </summary>
		[XmlAttribute(AttributeName = "FONT")]
		public int Font { get; set; }
		/// <summary>
		/// Символов в строке
		/// </summary>
		[XmlAttribute(AttributeName = "LENGTH")]
		public int Length { get; set; }
	}
}
