using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
	/// <summary>
	/// Ответ на завершение чека (DO CHECK END)
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class OkCheckEnd
	{
		/// <summary>
		/// Фискальный признак документа
		/// </summary>
		[XmlAttribute(AttributeName = "FP")]
		public string Fp { get; set; }
	}
}
