using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние ФН
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class FnState {
		/// <summary>
		/// Заводской номер ФН
		/// </summary>
		[XmlAttribute(AttributeName = "FN")]
		public string Fn { get; set; }
		/// <summary>
		/// Версия ФФД
		/// </summary>
		[XmlAttribute(AttributeName = "FFD")]
		public string Ffd { get; set; }
		/// <summary>
		/// Фаза жизни ФН (перечисления)
		/// </summary>
		[XmlIgnore]
		public EnumFnStatePhase Phase { get; set; }
		/// <summary>
		/// The device sends PHASE as text. Int32Converter accepts hex with a "0x" prefix as well as
		/// plain decimal. Writing always produces hex, so phase 3 becomes "0x3".
		/// </summary>
		[XmlAttribute(AttributeName = "PHASE")]
		public string PhaseLegacy {
			get => string.Format("0x{0:X}", (int)Phase);
			set {
				Phase = (EnumFnStatePhase)(int)new System.ComponentModel.Int32Converter().ConvertFromString(value);
			}
		}
		/// <summary>
		/// Признак регистрации
		/// </summary>
		[XmlAttribute(AttributeName = "REG")]
		public string Reg { get; set; }
		/// <summary>
		/// Срок валидности даты регистрации ККТ
		/// </summary>
		[XmlIgnore]
		public DateTime Valid { get; set; }
		/// <summary>
		/// Parsing uses the current culture, while writing always uses yyyy-MM-dd. A null attribute
		/// gives DateTime.MinValue; unparsable text throws.
		/// </summary>
		[XmlAttribute(AttributeName = "VALID")]
		public string ValidLegacy {
			get => string.Format("{0:yyyy-MM-dd}", Valid);
			set {
				Valid = Convert.ToDateTime(value);
			}
		}
		/// <summary>
		/// Последний переданный ФД
		/// </summary>
		[XmlAttribute(AttributeName = "LAST")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Last { get; set; }
		/// <summary>
		/// Дата в ФН
		/// </summary>
		[XmlAttribute(AttributeName = "DATE")]
		public string Date { get; set; }
		/// <summary>
		/// Время в ФН
		/// </summary>
		[XmlAttribute(AttributeName = "TIME")]
		public string Time { get; set; }
		/// <summary>
		/// Флаги аварии ФН
		/// </summary>
		[XmlAttribute(AttributeName = "FLAG")]
		public string Flag { get; set; }
		/// <summary>
		/// Версия ОФД
		/// </summary>
		[XmlAttribute(AttributeName = "VER")]
		public string Ver { get; set; }
		[XmlAttribute(AttributeName = "TYPE")]
		public string Type { get; set; }
		/// <summary>
		/// ФФД пользователя
		/// </summary>
		[XmlAttribute(AttributeName = "EDITION")]
		public string Edition { get; set; }
	}
}
