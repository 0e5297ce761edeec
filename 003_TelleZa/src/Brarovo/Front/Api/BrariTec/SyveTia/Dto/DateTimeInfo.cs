using System;
using System.Globalization;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Устройство Информация о дате и времени
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class DateTimeInfo {
		/// <summary>
		/// Дата
		/// </summary>
		[XmlAttribute(AttributeName = "DATE")]
		public string Date { get; set; }
		/// <summary>
		/// Время
		/// </summary>
		[XmlAttribute(AttributeName = "TIME")]
		public string Time { get; set; }
		/// <summary>
		/// Дата и время, сформированная из полей Date и Time.
		/// </summary>
		/// <returns>Дата и время или исключение</returns>
		public DateTime ToDateTime () {
			// Both parts are required. The joined text must match exactly "yyyy-MM-dd HH:mm:ss",
			// or ParseExact throws FormatException.
			if(string.IsNullOrEmpty(Date) || string.IsNullOrEmpty(Time))
				throw new Exception($"Неверный ответ по дате({Date}) и времени ({Time})");
			return DateTime.ParseExact(Date + " " + Time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

		}
	}
}
