using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние смены
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class ShiftTotals {
		/// <summary>
		/// Номер смены
		/// </summary>
		[XmlAttribute(AttributeName = "SHIFT")]
		[System.ComponentModel.DefaultValue(-1)]
		public int Shift { get; set; }
		/// <summary>
		///  Результат счетчиков для приходных документов (операция 1)
		/// </summary>
		[XmlElement("INCOME")]
		public ShiftTotalsTotal Income { get; set; }
		/// <summary>
		/// Результат счетчиков для расходных документов (операция 2) - в чеках нет операции 4
		/// </summary>
		[XmlElement("PAYOUT")]
		public ShiftTotalsTotal Payout { get; set; }
		/// <summary>
		/// Состояние в смене
		/// </summary>
		[XmlElement("CASH")]
		public ShiftStateCash Cash { get; set; }
	}
	/// <summary>
	/// Результат счетчиков для приходных/расходных документов
	/// </summary>
	public class ShiftTotalsTotal {
		/// <summary>
		/// Количество документов
		/// </summary>
		[XmlAttribute(AttributeName = "COUNT")]
		public string Count { get; set; }
		/// <summary>
		/// Count carries two values. Extensions.GetInOutI takes part 0 for CountIn and part 1 for
		/// CountOut.
		/// </summary>
		[XmlIgnore]
		public int CountIn {
			get => Extensions.GetInOutI(Count, 0);
		}
		[XmlIgnore]
		public int CountOut {
			get => Extensions.GetInOutI(Count, 1);
		}
		/// <summary>
		/// Общая сумма документов
		/// </summary>
		[XmlAttribute(AttributeName = "TOTAL")]
		public string Total { get; set; }
		/// <summary>
		/// Total splits the same way: part 0 gives TotalIn and part 1 gives TotalOut, both through
		/// Extensions.GetInOut.
		/// </summary>
		[XmlIgnore]
		public decimal TotalIn {
			get => Extensions.GetInOut(Total, 0);
		}
		[XmlIgnore]
		public decimal TotalOut {
			get => Extensions.GetInOut(Total, 1);
		}
		/// <summary>
		/// Сумма (налич в кассе)
		/// </summary>
		[XmlAttribute(AttributeName = "T1136")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1136 { get; set; }
		/// <summary>
		/// Every paired In/Out property below reads parts 0 and 1 of one attribute string. The
		/// attribute keeps its raw device text.
		/// </summary>
		[XmlIgnore]
		public decimal CashIn {
			get => Extensions.GetInOut(T1136, 0);
		}
		[XmlIgnore]
		public decimal CashOut {
			get => Extensions.GetInOut(T1136, 1);
		}
		/// <summary>
		/// Сумма наком
		/// </summary>
		[XmlAttribute(AttributeName = "T1138")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1138 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1138.
		/// </summary>
		[XmlIgnore]
		public decimal CashlessIn {
			get => Extensions.GetInOut(T1138, 0);
		}
		[XmlIgnore]
		public decimal CashlessOut {
			get => Extensions.GetInOut(T1138, 1);
		}
		/// <summary>
		/// Сумма предоплаты
		/// </summary>
		[XmlAttribute(AttributeName = "T1218")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1218 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1218.
		/// </summary>
		[XmlIgnore]
		public decimal AvansIn {
			get => Extensions.GetInOut(T1218, 0);
		}
		[XmlIgnore]
		public decimal AvansOut {
			get => Extensions.GetInOut(T1218, 1);
		}
		/// <summary>
		/// Сумма кредита
		/// </summary>
		[XmlAttribute(AttributeName = "T1219")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1219 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1219.
		/// </summary>
		[XmlIgnore]
		public decimal CreditIn {
			get => Extensions.GetInOut(T1219, 0);
		}
		[XmlIgnore]
		public decimal CreditOut {
			get => Extensions.GetInOut(T1219, 1);
		}
		/// <summary>
		/// Сумма другими видами оплаты
		/// </summary>
		[XmlAttribute(AttributeName = "T1220")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1220 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1220.
		/// </summary>
		[XmlIgnore]
		public decimal OtherIn {
			get => Extensions.GetInOut(T1220, 0);
		}
		[XmlIgnore]
		public decimal OtherOut {
			get => Extensions.GetInOut(T1220, 1);
		}
		/// <summary>
		/// Сумма по расчетам с 20% НДС
		/// </summary>
		[XmlAttribute(AttributeName = "T1139")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1139 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1139.
		/// </summary>
		[XmlIgnore]
		public decimal Vat20In {
			get => Extensions.GetInOut(T1139, 0);
		}
		[XmlIgnore]
		public decimal Vat20Out {
			get => Extensions.GetInOut(T1139, 1);
		}
		/// <summary>
		/// Сумма по расчетам с 10% НДС
		/// </summary>
		[XmlAttribute(AttributeName = "T1140")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1140 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1140.
		/// </summary>
		[XmlIgnore]
		public decimal Vat10In {
			get => Extensions.GetInOut(T1140, 0);
		}
		[XmlIgnore]
		public decimal Vat10Out {
			get => Extensions.GetInOut(T1140, 1);
		}
		/// <summary>
		/// Сумма по расчетам с НДС 20/120%
		/// </summary>
		[XmlAttribute(AttributeName = "T1141")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1141 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1141.
		/// </summary>
		[XmlIgnore]
		public decimal Vat20120In {
			get => Extensions.GetInOut(T1141, 0);
		}
		[XmlIgnore]
		public decimal Vat20120Out {
			get => Extensions.GetInOut(T1141, 1);
		}
		/// <summary>
		/// Сумма по расчетам с НДС 10/110%
		/// </summary>
		[XmlAttribute(AttributeName = "T1142")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1142 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1142.
		/// </summary>
		[XmlIgnore]
		public decimal Vat10110In {
			get => Extensions.GetInOut(T1142, 0);
		}
		[XmlIgnore]
		public decimal Vat10110Out {
			get => Extensions.GetInOut(T1142, 1);
		}
		/// <summary>
		/// Сумма по расчетам с НДС 0%
		/// </summary>
		[XmlAttribute(AttributeName = "T1143")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1143 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1143.
		/// </summary>
		[XmlIgnore]
		public decimal Vat0In {
			get => Extensions.GetInOut(T1143, 0);
		}
		[XmlIgnore]
		public decimal Vat0Out {
			get => Extensions.GetInOut(T1143, 1);
		}
		/// <summary>
		/// Сумма по расчетам без НДС
		/// </summary>
		[XmlAttribute(AttributeName = "T1183")]
		[System.ComponentModel.DefaultValue(-1)]
		public string T1183 { get; set; }
		/// <summary>
		/// Parts 0 and 1 of T1183.
		/// </summary>
		[XmlIgnore]
		public decimal NoVatIn {
			get => Extensions.GetInOut(T1183, 0);
		}
		[XmlIgnore]
		public decimal NoVatOut {
			get => Extensions.GetInOut(T1183, 1);
		}
	}
}
