using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto {
	/// <summary>
	/// Состояние устройства
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "OK")]
	public class RegistrationData {
		/// <summary>
		/// Регистрационный номер ККТ регистрирующей организацией
		/// </summary>
		[XmlAttribute(AttributeName = "REG")]
		public string Reg { get; set; }
		/// <summary>
		/// Номер ФД отчёта о регистрации
		/// </summary>
		[XmlAttribute(AttributeName = "FD")]
		public string Fd { get; set; }
		/// <summary>
		/// Дата регистрации
		/// </summary>
		[XmlAttribute(AttributeName = "DATE")]
		public string Date { get; set; }
		/// <summary>
		/// Время регистрации
		/// </summary>
		[XmlAttribute(AttributeName = "TIME")]
		public string Time { get; set; }
		/// <summary>
		/// Система налогообложения (бит0,бит1,бит2,бит3,бит4,бит5) в 10-ном формате
		/// </summary>
		[XmlAttribute(AttributeName = "BASE")]
		public string Base { get; set; }
		/// <summary>
		/// ИНН организации (строка)
		/// </summary>
		[XmlAttribute(AttributeName = "T1013")]
		public string T1013 { get; set; }
		/// <summary>
		/// Adress retailery
		/// </summary>
		[XmlAttribute(AttributeName = "T1041")]
		public string T1041 { get; set; }
		/// <summary>
		/// Количество чеков коррекции, проданных по данному месту расчетов
		/// </summary>
		[XmlAttribute(AttributeName = "T1188")]
		public string T1188 { get; set; }
		/// <summary>
		/// Размер ОП
		/// </summary>
		[XmlAttribute(AttributeName = "T1189")]
		public string T1189 { get; set; }
		/// <summary>
		/// Размер одной записи в ОП
		/// </summary>
		[XmlAttribute(AttributeName = "T1190")]
		public string T1190 { get; set; }
		/// <summary>
		/// Режим подключения к ОФД (0-не подключено, 1-подключено через WI-FI, 2-подключено через Ethernet, 3-подключено через GSM)
		/// </summary>
		[XmlAttribute(AttributeName = "T1209")]
		public string T1209 { get; set; }
		/// <summary>
		/// Номер кассира
		/// </summary>
		[XmlAttribute(AttributeName = "T1037")]
		public string T1037 { get; set; }
		/// <summary>
		/// ИНН организации, совершающей расчет (строка)
		/// </summary>
		[XmlAttribute(AttributeName = "T1018")]
		public string T1018 { get; set; }
		/// <summary>
		/// Адрес организации, совершающей расчет (строка)
		/// </summary>
		[XmlAttribute(AttributeName = "T1017")]
		public string T1017 { get; set; }
		/// <summary>
		/// Номер автомата
		/// </summary>
		[XmlAttribute(AttributeName = "T1036")]
		public string T1036 { get; set; }
		/// <summary>
		/// URL ОФД
		/// </summary>
		[XmlAttribute(AttributeName = "T1062")]
		public string T1062 { get; set; }
		/// <summary>
		/// Режим юобработки (маска: 1-шифрования, 2-автономный режим, 4-автоматический режим, 8-применение в сфере услуг, 16-режим БСО, 32-режим зашифрования,64-Применениедля расчетов за услуги на европейском континенте,128- Применение в составе расчетов на рынте ЕАЭС, 256-Применение в местах, не предусматривающих передачу данных по каналам связи)
		/// </summary>
		[XmlAttribute(AttributeName = "MODE")]
		public string Mode { get; set; }
		/// <summary>
		/// Расширенный режим юобработки (10-ный вид функцианальных битов маски:
		/// 0x0001-интернет, не используется, 
		/// 0x0002- Интернет ЭЖ не используется,
		/// 0x004- Интернет Пл.приложеная, не используется, 
		/// 0x0008- Интернет Дисплей покуп-ля, не используется 
		/// 0x0010- распозн-е кода маркировки товаров, 
		/// 0x0020- распозн- е радиометок, 
		/// 0x04- Является агентом, не используется, 
		/// 0x080 Сервер отделения банка, не используется, 
		/// 0x0100-испол-е ОП (операна), 
		/// 0x0200-субагент получ денежн перевода, 
		/// 0x0400-субагент осущ выплат, 
		/// 0x0800 - индентиф-я про-яуслуг совмос-я с прин. фиск, 
		/// 0x1000-встроен-е стони корр-и ФД >=64 байт, 
		/// 0x2000- контрол неподтвержден-й доставки ФД с исп. маркировки для совмест-я с проверкой фискального чека с маркировкой кода , 
		/// 0x4000- необнуляем ОЗУ при вызове кмд 2
		/// </summary>
		[XmlAttribute(AttributeName = "ExtMODE")]
		public string ExtMode { get; set; }
		/// <summary>
		/// ИНН оператора базы
		/// </summary>
		[XmlAttribute(AttributeName = "T1062_Base")]
		public string T1062Base { get; set; }
		/// <summary>
		/// Размер ОЗУ
		/// </summary>
		[XmlAttribute(AttributeName = "T1077")]
		public string T1077 { get; set; }
		/// <summary>
		/// Адресс ККМ, стр
		/// </summary>
		[XmlElement(ElementName="T1048")]
		public string T1048 { get; set; }
		/// <summary>
		/// Делитель суммы скидки
		/// </summary>
		[XmlElement(ElementName="T1009")]
		public string T1009 { get; set; }
		/// <summary>
		/// Обновление до ФФД
		/// </summary>
		[XmlElement(ElementName="T1187")]
		public string T1187 { get; set; }
		/// <summary>
		/// док-т пл. служ. Параметр принтера	
		/// </summary>
		[XmlElement(ElementName="T1046")]
		public string T1046 { get; set; }
		/// <summary>
		/// Кастомная заг инф
		/// </summary>
		[XmlElement(ElementName="T1117")]
		public string T1117 { get; set; }
		/// <summary>
		/// Инфа от ФНС о недоходах, стр
		/// </summary>
		[XmlElement(ElementName="T1060")]
		public string T1060 { get; set; }
	}
}
