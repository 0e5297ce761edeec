using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние обработки кодов маркировки
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class MarkingCodeState {
		/// <summary>
		/// Состояние обработки кодов, требующих запроса через ОФД
		/// </summary>
		[XmlIgnore]
		public EnumMarkState Mark { get; set; }
		/// <summary>
		/// XML carries MARK as an int, and Mark exposes it as an enum. Unknown codes are kept as
		/// unnamed enum values, not rejected.
		/// </summary>
		[XmlAttribute(AttributeName = "MARK")]
		public int MarkLegacy {
			get => (int)Mark;
			set {
				Mark = (EnumMarkState)value;
			}
		}
		/// <summary>
		/// Состояние уведомлений
		/// </summary>
		[XmlIgnore]
		public EnumNoticeState Notice { get; set; }
		/// <summary>
		/// Same int-to-enum bridge for NOTICE; no range check is done.
		/// </summary>
		[XmlAttribute(AttributeName = "NOTICE")]
		public int NoticeLegacy {
			get => (int)Notice;
			set {
				Notice = (EnumNoticeState)value;
			}
		}
		/// <summary>
		/// Состояние предупреждений
		/// </summary>
		[XmlIgnore]
		public EnumWarningState Warning { get; set; }
		/// <summary>
		/// Same int-to-enum bridge for WARNING; no range check is done.
		/// </summary>
		[XmlAttribute(AttributeName = "WARNING")]
		public int WarningLegacy {
			get => (int)Warning  ;
			set {
				Warning = (EnumWarningState)value;
			}
		}
		/// <summary>
		/// Количество кодов в ОП, ожидающих проверки
		/// </summary>
		[XmlAttribute(AttributeName = "KEEP")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Keep { get; set; }
		/// <summary>
		/// Расширенный флаг
		/// </summary>
		[XmlAttribute(AttributeName = "FLAG")]
		public string Flag { get; set; }
		/// <summary>
		/// Количество кодов в ОП, требующих подтверждения (увеличивается, когда Marked=0)
		/// </summary>
		[XmlAttribute(AttributeName = "HOLDS")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Holds { get; set; }
		/// <summary>
		/// Общее количество кодов в ОП, ожидающих обработки
		/// </summary>
		[XmlAttribute(AttributeName = "PENDING")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Pendings { get; set; }
	}
}
