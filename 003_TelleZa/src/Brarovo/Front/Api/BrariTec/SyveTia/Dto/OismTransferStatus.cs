using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние передачи кодов в ОИСМ
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class OismTransferStatus {
		/// <summary>
		/// Количество ожидающих передачи в ОИСМ ответов на запросы проверки кодов
		/// </summary>
		[XmlAttribute(AttributeName = "NOTICE")]
		public int Notice { get; set; }
		/// <summary>
		/// Количество ожидающих передачи в ОИСМ запросов на проверку кодов
		/// </summary>
		[XmlAttribute(AttributeName = "PENDING")]
		public int Pending { get; set; }
		/// <summary>
		/// Текущий код, информация о котором передается в ОИСМ для проверки
		/// </summary>
		[XmlAttribute(AttributeName = "CURRENT")]
		public string Current { get; set; }
		/// <summary>
		/// Дата приема кода для проверки (шаблон YYYY-MM-DD)
		/// </summary>
		[XmlAttribute(AttributeName = "DATE")]
		public string Date { get; set; }
		/// <summary>
		/// Время приема кода для проверки (шаблон hh:mm:ss)
		/// </summary>
		[XmlAttribute(AttributeName = "TIME")]
		public string Time { get; set; }
		/// <summary>
		/// Состояние ОП. Может принимать два значения: 0 – сфискализирован,но не передан в ОИСМ, 1 – сфискализирован и передан в ОИСМ
		/// </summary>
		[XmlAttribute(AttributeName = "STORAGE")]
		public int Storage { get; set; }
		/// <summary>
		/// Номер первого не переданного в ОИСМ кода
		/// </summary>
		[XmlAttribute(AttributeName = "FIRST")]
		public string First { get; set; }
		/// <summary>
		/// Серийный номер принятого кода из единого счетчика записей в ОП
		/// </summary>
		[XmlAttribute(AttributeName = "No")]
		public string No { get; set; }
	}
}
