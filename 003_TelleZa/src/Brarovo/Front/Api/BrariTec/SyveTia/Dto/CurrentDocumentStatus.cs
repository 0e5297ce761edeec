using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние текущего документа
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class CurrentDocumentStatus {
		/// <summary>
		/// Номер фискального документа
		/// </summary>
		[XmlAttribute(AttributeName = "FD")]
		[System.ComponentModel.DefaultValue(-1)]
		public int FdNumber { get; set; }
		/// <summary>
		/// Номер последнего фискального документа в сообщении оператору
		/// </summary>
		[XmlAttribute(AttributeName = "TXT")]
		[System.ComponentModel.DefaultValue(-1)]
		public int TxtNumber { get; set; }
		/// <summary>
		/// Размер документа в байтах
		/// </summary>
		[XmlAttribute(AttributeName = "SIZE")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Size { get; set; }
		/// <summary>
		/// Состояние текущего документа
		/// </summary>
		[XmlIgnore]
		public EnumDocumentStatusState State { get; set; }
		/// <summary>
		/// XmlSerializer reads and writes the raw int here, and State exposes it as an enum. An
		/// unknown value is cast without error.
		/// </summary>
		[XmlAttribute(AttributeName = "STATE")]
		public int StateLegacy {
			get => (int)State;
			set {
				State = (EnumDocumentStatusState)value;
			}
		}
		/// <summary>
		/// Тип документа
		/// </summary>
		[XmlIgnore]
		public EnumDocumentStatusType Type { get; set; }
		/// <summary>
		/// Same int-to-enum bridge as StateLegacy. Values outside EnumDocumentStatusType stay as
		/// unnamed numbers.
		/// </summary>
		[XmlAttribute(AttributeName = "TYPE")]
		public int TypeLegacy {
			get => (int)Type;
			set {
				Type = (EnumDocumentStatusType)value;
			}
		}
	}
}
