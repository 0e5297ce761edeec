using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние смены
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class ShiftState {
		/// <summary>
		/// Текущий номер смены, -1 – смена не открыта
		/// </summary>
		[XmlAttribute(AttributeName = "SHIFT")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Shift { get; set; }
		/// <summary>
		/// Номер ФД, закрывшего смену
		/// </summary>
		[XmlAttribute(AttributeName = "FD")]
		public int Fd { get; set; }
		/// <summary>
		/// Количество чеков в смене. В случае, если смена не открыта - 0; если в смене >= 65535 документов или количество чеков не ВО, то возвращает – не определено (255)
		/// </summary>
		[XmlAttribute(AttributeName = "COUNT")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Count { get; set; }
		/// <summary>
		/// Код валидации ключа
		/// </summary>
		[XmlAttribute(AttributeName = "KeyValid")]
		[System.ComponentModel.DefaultValue(-1)]
		public int KeyValid { get; set; }
		/// <summary>
		/// Состояние в смене 
		/// </summary>
		[XmlIgnore]
		public EnumShiftState State { get; set; }
		/// <summary>
		/// STATE is read as an int and exposed through State. A value outside EnumShiftState does
		/// not throw.
		/// </summary>
		[XmlAttribute(AttributeName = "STATE")]
		public int StateLegacy {
			get => (int)State;
			set {
				State = (EnumShiftState)value;
			}
		}
		/// <summary>
		/// Результат счетчиков смены
		/// </summary>
		[XmlElement("CASH")]
		public ShiftStateCash Cash { get; set; }
		/// <summary>
		/// Данные о документах, переданных в ОФД в смене - если COUNT>0
		/// </summary>
		[XmlElement("OFD")]
		public ShiftStateOfd Ofd { get; set; }

	}
	/// <summary>
	/// Child CASH element. Total stays 0 when the attribute is absent.
	/// </summary>
	public class ShiftStateCash {
		/// <summary>
		/// Сумма счетчика наличности
		/// </summary>
		[XmlAttribute(AttributeName = "TOTAL")]
		public int Total { get; set; }
	}
	/// <summary>
	/// Child OFD element. It is null after deserialization when the reply has no OFD element.
	/// </summary>
	public class ShiftStateOfd {
		/// <summary>
		/// Количество непереданных в ОФД документов
		/// </summary>
		[XmlAttribute(AttributeName = "COUNT")]
		public int Count { get; set; }
		/// <summary>
		/// Номер первого из непередачанных документов в ОФД
		/// </summary>
		[XmlAttribute(AttributeName = "FIRST")]
		public int First { get; set; }
		/// <summary>
		/// дата формирования первого непереданного документа в сутки
		/// </summary>
		[XmlAttribute(AttributeName = "DATE")]
		public string Date { get; set; }
		/// <summary>
		/// Время формирвоания первого непереданного документа в сутки
		/// </summary>
		[XmlAttribute(AttributeName = "TIME")]
		public string Time { get; set; }
	}
}
