using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using GetPrinterStatus = Brarovo.Front.Api.BrariTec.SyveTia.Dto.GetPrinterStatus;
using TelleZa;
using TelleZa.Dto;
using SyveTia;
using SyveTia.Dto;

namespace TelleZa
{
    /// <summary> Протокол обмена с принтерами М.Renvorio </summary>
    public class SyveTia : IDisposable
    {
        /// <summary>Доставит сообщение отправителю</summary>
        public delegate void TransmissionDelegate(string message);

        /// <summary>Событие для отправки сообщений</summary>
        public event TransmissionDelegate TransmissionEvent;

        /// <summary>Логгирование текущих данных</summary>
        public void Notify(string message)
        {
            // This is raised synchronously on the calling thread. With no subscribers, the message
            // is dropped.
            TransmissionEvent?.Invoke(message);
        }

        /// <summary>Формирует новый пустой пакет</summary>
        private XElement AddElement => new XElement("ADD");

        /// <summary>Формирует новый пустой пакет</summary>
        private XElement DoElement => new XElement("DO");

        /// <summary>Формирует новый пустой пакет</summary>
        private XElement SetElement => new XElement("SET");

        /// <summary>Формирует новый пустой пакет</summary>
        private XElement GetElement => new XElement("GET");

        /// <summary>Формирует новый пустой пакет</summary>
        private XElement MakeElement => new XElement("MAKE");

        /// <summary>Формирует новый пустой пакет</summary>
        private XElement DeviceElement => new XElement("DEVICE");

        /// <summary>Создать запрос на чтение</summary>
        private XElement createGet(string attr, string val)
        {
            var e = GetElement;
            e.SetAttributeValue(attr, val);
            return e;
        }

        private readonly Random random = new Random();

        /// <summary>
        /// The result is a hex string of the given length. Each random byte gives two characters,
        /// and one extra nibble is added when the length is odd. For example, 6 gives 3 bytes,
        /// which makes 6 characters. The string is used only to tell connections apart in the log.
        /// </summary>
        private string GetRandomHexNumber(int digits)
        {
            byte[] buffer = new byte[digits / 2];
            random.NextBytes(buffer);
            string result = String.Concat(buffer.Select(x => x.ToString("X2")).ToArray());
            if (digits % 2 == 0) return result;
            return result + random.Next(16).ToString("X");
        }

        /// <summary> Инициализирует протокол в соответствии с полученными аргументами </summary>
        /// <param name="args"> Параметры коллекции </param>
        /// <param name="type"> Тип протокола, которые нужно использовать </param>
        public SyveTia(string[] args, EnumConnectionType type)
        {
            // The id is assigned before the first Notify so that every log line carries it.
            // Nothing can be subscribed during the constructor, so the constructor's own Notify
            // calls reach no handler.
            _id = GetRandomHexNumber(6);
            Notify("SyveTia.ctor (" + _id + ") :: started");

            // Устанавливает подключение
            switch (type)
            {
                case EnumConnectionType.Lan:
                    worker = new LanSolrerexLowProtocol();
                    break;
                case EnumConnectionType.LanLocal:
                    worker = new LanSolrerexLowProtocol();
                    break;
                case EnumConnectionType.RsUsb:
                    worker = new RsSolrerexLowProtocol();
                    break;
                default:
                    worker = null;
                    break;
            }
            // An unknown connection type throws here. After this point worker is never null in the
            // constructor.
            if (worker == null) throw new Exception("Протокол не выбран");

            // Передаем нужные данные в подключение для установки соединения
            worker?.SetCommunication(args);

            //Транслируем логгирование из интерфейса
            if (worker != null) worker.TransmissionEvent += this.WorkerOnTransmissionEvent;

            Notify("SyveTia.ctor (" + _id + ") :: finished");
        }

        /// <summary>
        /// Messages from the low-level worker are forwarded with a "(LOW)" prefix so they can be
        /// told apart in the shared log.
        /// </summary>
        private void WorkerOnTransmissionEvent(string message)
        {
            this.Notify("(LOW) : " + message);
        }

        /// <summary> Закрывает порт </summary>
        public void ClosePort()
        {
            Notify("SyveTia.ClosePort (" + _id + ") :: started");
            try
            {
                // Errors are logged and not rethrown, so closing can be called repeatedly without
                // exceptions escaping.
                worker?.ClosePort();
                Notify("SyveTia.ClosePort (" + _id + ") :: finished");
            }
            catch (Exception ex)
            {
                Notify("SyveTia.ClosePort (" + _id + ") :: Error : " + ex.Message);
            }
        }

        /// <summary>Получить модель и номер СОМ порта или ресурса ККМ М.Renvorio</summary>
        /// <returns>Вернутся сведения о ККМ из которого можно получить модель и СОМ порт или ресурса</returns>
        public GetPrinterStatus GetPrinter()
        {
            return Execute(createGet("PRINTER", "?")).Deserialize<GetPrinterStatus>(this);
        }

        /// <summary>Установить модель и номер СОМ порта или ресурса ККМ М.Renvorio</summary>
        /// <param name="printerStatus">Сведения об оборудовании, необходимо получить методом GetPrinter</param>
        /// <param name="paper">Ширина бумаги</param>
        /// <param name="fontType">Тип шрифта</param>
        public void SetPrinter(GetPrinterStatus printerStatus, int paper, int fontType)
        {
            var set = SetElement;
            // Port and baud rate are copied from an earlier GetPrinter result, so that result must
            // not be null.
            set.SetAttributeValue("PRINTER", printerStatus.Printer);
            set.SetAttributeValue("BAUDRATE", printerStatus.Baudrate);
            set.SetAttributeValue("PAPER", paper);
            set.SetAttributeValue("FONT", fontType);
            Execute(set);
        }

        /// <summary> Возвращает данные о текущем документе </summary>
        /// <returns>Вернутся сведения о текущем документе</returns>
        public CurrentDocumentStatus GetCurrentDocumentStatus()
        {
            return Execute(createGet("DOC", "0")).Deserialize<CurrentDocumentStatus>(this);
        }

        /// <summary> Возвращает смены </summary>
        /// <returns>Вернётся тип смены</returns>
        public ShiftState GetShiftState()
        {
            return Execute(createGet("INFO", "0")).Deserialize<ShiftState>(this);
        }

        /// <summary>Расширенная информация</summary>
        /// <returns>Вернётся типа кассы, заводской номер, версия ПО, версия ЭКЛЗ</returns>
        public DeviceInformation GetDeviceExt()
        {
            return Execute(createGet("VER", "?")).Deserialize<DeviceInformation>(this);
        }

        /// <summary>Данные регистрации</summary>
        /// <returns>Вернётся ИНН, тип налогообложения, модель</returns>
        public RegistrationData GetRegData()
        {
            return Execute(createGet("REG", "?")).Deserialize<RegistrationData>(this);
        }

        /// <summary> Получение текущих даты и времени с ККМ </summary>
        /// <returns>Вернётся дата и время с ККМ</returns>
        public DateTime? GetDateTime()
        {
            var g = GetElement;
            g.SetAttributeValue("DATE", "?");
            g.SetAttributeValue("TIME", "?");

            // Returns null when deserialization yields null.
            return Execute(g).Deserialize<DateTimeInfo>(this)?.ToDateTime();
        }

        /// <summary>Расширенная информация</summary>
        /// <returns>Вернётся типа кассы, заводской номер, версия ПО, версия ЭКЛЗ</returns>
        public string GetDevice()
        {
            // Returns null when the reply has no DEV attribute.
            return Execute(createGet("DEV", "?"))?.Attribute("DEV")?.Value;
        }

        /// <summary>Состояние ФН</summary>
        /// <returns>Вернётся состояние ФН</returns>
        public FnState GetFnState()
        {
            return Execute(createGet("INFO", "FN")).Deserialize<FnState>(this);
        }

        /// <summary> Определяет конмутационное состояние пинтера (выключен или включен) </summary>
        /// <returns>true - прибор включен</returns>
        public bool GetPowerState()
        {
            // A missing reply attribute counts as off. Only the exact value "1" means on.
            return (Execute(createGet("POWER", "?"))?.Attribute("POWER")?.Value ?? "0").Equals("1");
        }

        /// <summary> Включает прибор </summary>
        public void SetPorwerState()
        {
            var set = SetElement;
            set.SetAttributeValue("POWER", "1");
            Execute(set);
        }

        /// <summary>Состояние ОКП сессии</summary>
        /// <returns>Вернётся состояние ОКП сессии</returns>
        public OkpKeyStatus GetOkpKeyStatus()
        {
            var g = GetElement;
            g.SetAttributeValue("INFO", "KEY");

            return Execute(g).Deserialize<OkpKeyStatus>(this);
        }

        /// <summary>Состояние передачи сообщений ОИСМ</summary>
        /// <returns>Вернётся состояние передачи сообщений ОИСМ</returns>
        public OismTransferStatus GetOismTransferStatus()
        {
            return Execute(createGet("INFO", "NOT")).Deserialize<OismTransferStatus>(this);
        }

        /// <summary> Отменить операцию сеанса ОИСМ </summary>
        public void OismCancel()
        {
            var set = DoElement;
            set.SetAttributeValue("OISM", "CANCEL");
            Execute(set);
        }

        /// <summary> Инициировать операцию сеанса ОИСМ "Начало" </summary>
        /// <returns>Длина сообщения</returns>
        public int OismBegin()
        {
            var set = DoElement;
            set.SetAttributeValue("OISM", "BEGIN");
            var result = Execute(set);
            // A missing LENGTH gives an empty string, and Convert.ToInt16 throws FormatException
            // on it. A length above 32767 overflows Int16.
            return System.Convert.ToInt16(result?.Attribute("LENGTH")?.Value ?? "");
        }

        /// <summary> Прочитать порцию сообщения сеанса ОИСМ </summary>
        /// <param name="offset"> Смещение блока сообщения от начала, байт </param>
        /// <param name="length"> Длина блока сообщения для чтения, байт. От 1 до 1000.</param>
        public OfdBlockMessage OismRead(int offset, int length)
        {
            // Only the upper bound of 1000 is checked here. Zero, negative and offset values are
            // sent as given.
            if (length > 1000) throw new Exception("OISM READ length can't be more than 1000.");

            var set = DoElement;
            set.SetAttributeValue("OISM", "READ");
            set.SetAttributeValue("OFFSET", offset);
            set.SetAttributeValue("LENGTH", length);
            return Execute(set).Deserialize<OfdBlockMessage>(this);
        }

        /// <summary> Инициировать операцию сеанса ОИСМ "Конец" </summary>
        public void OismEnd()
        {
            var set = DoElement;
            set.SetAttributeValue("OISM", "END");
            Execute(set);
        }

        /// <summary> Сформировать данные в соответствии со статусом передачи сообщений в ОИСМ </summary>
        public void OismLoad(int size, string data)
        {
            var set = DoElement;
            set.SetAttributeValue("OISM", "LOAD");
            set.SetAttributeValue("LENGTH", size);
            // Data goes into the element text, after the LENGTH attribute. LENGTH is sent as given
            // and is not checked against the data.
            set.Value = data;
            Execute(set);
        }

        /// <summary> Определяет текущее состояние кода маркировки упаковки </summary>
        public ReqMarkingCode GetTryMarkingCode(string code)
        {
            // The marking code is sent as uppercase hex of its UTF-8 bytes, with no separators.
            // For example, "A1" becomes "4131". A null code throws in GetBytes.
            var xa = new XElement("KM", BitConverter.ToString(Encoding.UTF8.GetBytes(code)).Replace("-", ""));
            var set = DoElement;
            set.SetAttributeValue("MARK", "TRY");
            set.Add(xa);
            return Execute(set).Deserialize<ReqMarkingCode>(this);
        }

        /// <summary> Запрашивает статус кода маркировки с именем ОИСМ </summary>
        /// <param name="code">кодирует код маркировки</param>
        /// <param name="amount"> ItemQuantity - Количество товара</param>
        public ReqMarkingCode GetTestMarkingCode(string code, decimal amount, EnumWaitingMarkingState state, string unit, int? qtyPart, int? qtyOf)
        {
            var xa = new XElement("KM", BitConverter.ToString(Encoding.UTF8.GetBytes(code)).Replace("-", ""));
            var set = DoElement;
            set.SetAttributeValue("MARK", "TEST");
            set.SetAttributeValue("ITEM", amount);
            set.SetAttributeValue("ST", (int)state);
            // Attributes and QTY are added before the KM element, so KM is the last child.
            AddQTY(ref set, unit, qtyPart, qtyOf);
            set.Add(xa);
            return Execute(set).Deserialize<ReqMarkingCode>(this);
        }

        /// <summary> Запрашивает статус кода маркировки и сразу отправляет в ОИСМ </summary>
        /// <param name="code">кодирует код маркировки</param>
        /// <param name="amount"> ItemQuantity - Количество товара</param>
        public ReqMarkingCode GetMarkingCode(string code, decimal amount, EnumWaitingMarkingState state, string unit, int? qtyPart, int? qtyOf)
        {
            var xa = new XElement("KM", BitConverter.ToString(Encoding.UTF8.GetBytes(code)).Replace("-", ""));
            var set = DoElement;
            set.SetAttributeValue("MARK", "GET");
            set.SetAttributeValue("ITEM", amount);
            set.SetAttributeValue("ST", (int)state);
            AddQTY(ref set, unit, qtyPart, qtyOf);
            set.Add(xa);
            return Execute(set).Deserialize<ReqMarkingCode>(this);
        }

        /// <summary> Добавляет в хмл поля, связанные с фасовкой </summary>
        private void AddQTY(ref XElement tmc, string unit, int? qtyPart, int? qtyOf)
        {
            if (!string.IsNullOrEmpty(unit))
            {
                tmc.SetAttributeValue("UNIT", unit);
            }
            if (qtyPart.HasValue && qtyOf.HasValue)
            {
                var qty = new XElement("QTY");
                qty.SetAttributeValue("PART", qtyPart);
                qty.SetAttributeValue("OF", qtyOf);
                tmc.Add(qty);
            }
        }

        /// <summary> Запрос разрешительного режима  </summary>
        public ReqMarkingCode GetReqMarkingCode(decimal amount, EnumWaitingMarkingState state, string unit, int? qtyPart, int? qtyOf)
        {
            var set = DoElement;
            set.SetAttributeValue("MARK", "REQ");
            set.SetAttributeValue("ITEM", amount);
            set.SetAttributeValue("ST", (int)state);
            AddQTY(ref set, unit, qtyPart, qtyOf);

            return Execute(set).Deserialize<ReqMarkingCode>(this);
        }

        /// <summary> Загружает данные из загрузочного сегмента оперативной памяти в ОИСМ </summary>
        /// <param name="loadData">Данные из ранее сохраненного сегмента с помощью команды MARK SAVE</param>
        public ReqMarkingCode GetLoadMarkingCode(string loadData)
        {
            var set = DoElement;
            set.SetAttributeValue("MARK", "LOAD");
            // The data is placed as the element text. XML escaping is left to LINQ to XML.
            set.Value = loadData;
            return Execute(set).Deserialize<ReqMarkingCode>(this);
        }

        /// <summary> Сохраняет данные ОИСМ и размещает их в сегменте оперативной памяти </summary>
        public ReqMarkingCode GetSaveMarkingCode()
        {
            var set = DoElement;
            set.SetAttributeValue("MARK", "SAVE");
            return Execute(set).Deserialize<ReqMarkingCode>(this);
        }

        /// <summary> Сбрасывает ОИСМ в ККМ и загружает в порядке очередности полученных сообщений ОИСМ </summary>
        public void ResetMarkingCode()
        {
            var set = DoElement;
            set.SetAttributeValue("MARK", "RESET");
            Execute(set);
        }

        /// <summary> Задает статус кода маркировки </summary>
        /// <param name="code">кодирует код маркировки</param>
        public void SetMarkingCode(string code, EnumWaitingMarkingState state)
        {
            var xa = new XElement("KM", BitConverter.ToString(Encoding.UTF8.GetBytes(code)).Replace("-", ""));
            var set = DoElement;
            set.SetAttributeValue("MARK", "SET");
            set.SetAttributeValue("ST", (int)state);
            set.Add(xa);
            Execute(set);
        }

        /// <summary>Настройки ОФД для ЭКТ</summary>
        public OfdSettings GetOfdSettings()
        {
            var g = GetElement;
            g.SetAttributeValue("OFD", "?");
            return Execute(g).Deserialize<OfdSettings>(this);
        }

        /// <summary>Настройки ОИСМ</summary>
        public OismSettings GetOismSettings()
        {
            var g = GetElement;
            g.SetAttributeValue("OISM", "?");
            return Execute(g).Deserialize<OismSettings>(this);
        }

        /// <summary>Настройки ОКП</summary>
        /// <returns>Вернётся настройка ОКП</returns>
        public OkpSettings GetOkpSettings()
        {
            var g = GetElement;
            g.SetAttributeValue("OKP", "?");
            return Execute(g).Deserialize<OkpSettings>(this);
        }

        /// <summary>Прочитать сообщение ОКП</summary>
        /// <returns>Вернётся блок сообщения</returns>
        public OfdBlockMessage OkpRead()
        {
            var set = DoElement;
            set.SetAttributeValue("OKP", "READ");
            return Execute(set).Deserialize<OfdBlockMessage>(this);
        }

        /// <summary> Сформировать данные в соответствии со статусом передачи сообщений в МГ </summary>
        /// <param name="size">Длина сообщения</param>
        /// <param name="data">Блок сообщения в Base64</param>
        public void OkpLoad(int size, string data)
        {
            var set = DoElement;
            set.SetAttributeValue("OKP", "LOAD");
            set.SetAttributeValue("LENGTH", size);
            set.Value = data;
            Execute(set);
        }

        /// <summary> Инициировать операцию сеанса ОФД "Начало" </summary>
        /// <returns>Длина сообщения</returns>
        public int OfdBegin()
        {
            var set = DoElement;
            set.SetAttributeValue("OFD", "BEGIN");
            var result = Execute(set);
            // This has the same parsing rule as OismBegin. A missing or empty LENGTH throws, and
            // the value must fit in Int16.
            return System.Convert.ToInt16(result?.Attribute("LENGTH")?.Value ?? "");
        }

        /// <summary> Прочитать порцию сообщения сеанса ОФД </summary>
        public OfdBlockMessage OfdRead(int offset, int length)
        {
            // The 1000 upper bound matches OismRead. Values below 1 are not rejected here.
            if (length > 1000) throw new Exception("OFD READ length can't be more than 1000.");

            var set = DoElement;
            set.SetAttributeValue("OFD", "READ");
            set.SetAttributeValue("OFFSET", offset);
            set.SetAttributeValue("LENGTH", length);
            return Execute(set).Deserialize<OfdBlockMessage>(this);
        }

        /// <summary> Инициировать операцию сеанса ОФД "Конец" </summary>
        public void OfdEnd()
        {
            var set = DoElement;
            set.SetAttributeValue("OFD", "END");
            Execute(set);
        }

        /// <summary> Отменить операцию сеанса ОФД </summary>
        public void OfdCancel()
        {
            var set = DoElement;
            set.SetAttributeValue("OFD", "CANCEL");
            Execute(set);
        }

        /// <summary> Сформировать данные в соответствии со статусом передачи сообщений в ОФД </summary>
        public void OfdLoad(int size, string data)
        {
            var set = DoElement;
            set.SetAttributeValue("OFD", "LOAD");
            set.SetAttributeValue("LENGTH", size);
            set.Value = data;
            Execute(set);
        }

        /// <summary>Состояние кадра маркировки</summary>
        public MarkingCodeState GetMarkingCodeState()
        {
            return Execute(createGet("INFO", "MRK")).Deserialize<MarkingCodeState>(this);
        }

        /// <summary>Статус передачи сообщений в ОФД</summary>
        public OfdTransferStatus GetOfdTransferStatus()
        {
            return Execute(createGet("INFO", "OFD")).Deserialize<OfdTransferStatus>(this);
        }

        /// <summary>Итоги текущей смены по чекам</summary>
        public ShiftTotals GetShiftTotalsByCheque()
        {
            return Execute(createGet("INFO", "1")).Deserialize<ShiftTotals>(this);
        }

        /// <summary>Итоги текущей смены по чекам коррекции</summary>
        public ShiftTotals GetShiftTotalsByCorrection()
        {
            return Execute(createGet("INFO", "2")).Deserialize<ShiftTotals>(this);
        }

        /// <summary>Итоги всех непереданных смен по чекам.</summary>
        public AllShiftsTotals GetShiftAllTotalsByCheque()
        {
            return Execute(createGet("INFO", "3")).Deserialize<AllShiftsTotals>(this);
        }

        /// <summary> Открыть денежный ящик </summary>
        public void OpenCashBox()
        {
            var set = DeviceElement;
            set.SetAttributeValue("JOB", "4");
            Execute(set);
        }

        /// <summary>Запрос состояния ККМ</summary>
        public bool GetPrinterStatus()
        {
            var set = DeviceElement;
            set.SetAttributeValue("JOB", "3");
            var result = Execute(set);
            // A non-OK reply never reaches this line, because Execute already throws. So this
            // returns true whenever Execute returns.
            if (result.Name.ToString().ToUpper().Equals("OK")) return true;
            throw new SolrerexException(result);
        }

        /// <summary>Состояния денежного ящика</summary>
        public bool CashBoxStatus()
        {
            var set = DeviceElement;
            set.SetAttributeValue("JOB", "5");
            var result = Execute(set)?.Attribute("DRAWER")?.Value;
            // Only "1" means the drawer is open. A missing attribute gives false.
            return (result ?? "0") == "1";
        }

        /// <summary>Кассир и ИНН пользователя</summary>
        public (string, string) GetCahier()
        {
            var result = Execute(this.createGet("CASHIER", "?"));
            // Either element of the tuple is null when the device leaves out that attribute.
            return (result?.Attribute("CASHIER")?.Value, result?.Attribute("INN")?.Value);
        }

        /// <summary>Установить дату и время ККМ</summary>
        public void SetDateTime(DateTime dt)
        {
            var set = SetElement;
            // The date and time are formatted from the local value as passed. No time zone
            // conversion is done.
            set.SetAttributeValue("DATE", dt.ToString("yyyy-MM-dd"));
            set.SetAttributeValue("TIME", dt.ToString("HH:mm:ss"));
            Execute(set);
        }

        /// <summary> Установить кассира </summary>
        public void SetCashier(string name, string inn = "")
        {
            var set = SetElement;
            set.SetAttributeValue("CASHIER", name);
            // INN is sent only when it is given, so an empty string leaves the attribute out.
            if (!string.IsNullOrEmpty(inn))
            {
                set.SetAttributeValue("INN", inn);
            }
            Execute(set);
        }

        /// <summary> X - отчёт </summary>
        public void GetXReport()
        {
            var x = MakeElement;
            x.SetAttributeValue("REPORT", "X");
            Execute(x);
        }

        /// <summary> Печать ЧЕКа и закрытия заначения </summary>
        public void Print()
        {
            Execute(new XElement("PRINT"));
        }

        /// <summary> Открывает смену и возвращает номер текущей смены </summary>
        public string OpenShift()
        {
            var set = DoElement;
            set.SetAttributeValue("SHIFT", "OPEN");

            // This returns the whole OK reply serialized as XML, not a parsed shift number.
            return Execute(set).ToString();
        }

        /// <summary> Закрывает смену и возвращает номер текущей смены </summary>
        public string CloseShift()
        {
            var set = DoElement;
            set.SetAttributeValue("SHIFT", "CLOSE");

            return Execute(set).ToString();
        }

        ///<summary> Открыть чек с коррекцией </summary>
        ///<param name="correctionCalc"> Признак расчёта </param>
        ///<param name="taxSystem">СНО</param>
        ///<param name="correctionType">Тип коррекции</param>
        ///<param name="settlementAddress">Адрес</param>
        ///<param name="settlementPlace">Место</param>
        ///<param name="correctionDate">Дата совершения чека коррекции</param>
        ///<param name="correctionNumber">Номер чека коррекции</param>
        public void OpenFiscalCorrection(EnumCorrectionCalculationSign correctionCalc, EnumTaxationSystem taxSystem, EnumCorrectionType correctionType, string settlementAddress,
            string settlementPlace, string correctionDate, string correctionNumber)
        {
            var set = DoElement;
            set.SetAttributeValue("CHECK", "CORR");
            set.SetAttributeValue("TYPE", (int)correctionCalc);
            set.SetAttributeValue("TAX", (int)taxSystem);
            set.Add(new XElement("T1173", (int)correctionType));
            if (!string.IsNullOrEmpty(settlementAddress))
            {
                set.Add(new XElement("T1009", settlementAddress));
            }
            if (!string.IsNullOrEmpty(settlementPlace))
            {
                set.Add(new XElement("T1187", settlementPlace));
            }
            // T1174 always carries the correction date (T1178). The document number T1179 is added
            // only for the Prescribed correction type. Any correctionNumber passed with another
            // type is ignored.
            var t1174 = new List<XElement>
            {
                new XElement("T1178", correctionDate)
            };
            if (correctionType == EnumCorrectionType.Prescribed)
            {
                t1174.Add(new XElement("T1179", correctionNumber));
            }
            set.Add(new XElement("T1174", t1174));

            Execute(set);
        }

        /// <summary>Открыть нефискальный чек</summary>
        public void NonFiscalChequeOpen()
        {
            var set = DoElement;
            set.SetAttributeValue("CHECK", "TXT");
            Execute(set);
        }

        /// <summary>Внесение наличности</summary>
        public void AddCash(string amount)
        {
            var xf = this.AddElement;
            xf.SetAttributeValue("CASH", amount);
            this.Execute(xf);
        }

        /// <summary>Нанести горизонтальную линию</summary>
        public void AddLine(EnumLineThin line = EnumLineThin.Thin)
        {
            var set = AddElement;
            set.SetAttributeValue("LINE", (int)line);
            Execute(set);
        }

        /// <summary>Наносит строку текста на печатный документ</summary>
        public void AddForm(string text, string format = "000000")
        {
            var add = AddElement;
            // Empty or null text is sent as a single space, so a blank line is still printed.
            if (string.IsNullOrEmpty(text)) text = " ";
            add.SetAttributeValue("FORM", format);
            add.Add(new XElement("TEXT", text));
            Execute(add);
        }

        ///<summary>Наносит штрихкод на печатный документ</summary>
        ///<param name="value">Данные ШК</param>
        ///<param name="ean">Тип ШК, кодирует BARCODE TYPE </param>
        ///<param name="x">Координата X, пиксы определены хеадером отчёта. Номер столбца</param>
        ///<param name="y">Координата Y, номер строки </param>
        public void AddBarcode(string value, EnumEanType ean, int x, int y)
        {
            var add = AddElement;
            add.SetAttributeValue("BAR", (int)ean);
            add.SetAttributeValue("X", x);
            add.SetAttributeValue("Y", y);
            add.Add(new XElement("VAL", value));
            Execute(add);
        }

        /// <summary> Наносит QR на печатный документ </summary>
        /// <param name="value">Данные QR</param>
        /// <param name="text">текст под QR</param>
        /// <param name="x">Координата X, 1-6 значение отступа</param>
        /// <param name="y">Координата Y, 2-5 способ отображения, на экране картинкой, а в принтере QR, 0-1 игнорируются </param>
        /// <param name="align">1 центрирование</param>
        public void AddQr(string value, string text, int x = 2, int y = 3, int align = 1)
        {
            var add = AddElement;
            add.SetAttributeValue("BAR", 9);
            add.SetAttributeValue("X", x);
            add.SetAttributeValue("Y", y);
            add.SetAttributeValue("ALIGN", align);
            add.Add(new XElement("VAL", value));
            // The TEXT caption under the QR code is optional and is left out when empty.
            if (!string.IsNullOrEmpty(text)) add.Add(new XElement("TEXT", text));
            Execute(add);
        }

        ///<summary> Наносит растровый рисунок на печатный документ </summary>
        ///<param name="pic">Определяет номер графики</param>
        ///<param name="pos">выравнивает картинку</param>
        public void AddPic(int pic, int pos)
        {
            // The bounds are checked after PIC is set, but before anything is sent. An
            // out-of-range pic or pos throws without contacting the device.
            var add = AddElement;
            add.SetAttributeValue("PIC", pic);
            // Both the picture number and the position are accepted with inclusive bounds, 0 to 22
            // and 0 to 2.
            if (pic < 0 || pic > 22) throw new SolrerexException("Значение номера картинки за пределами разрешенных (0-22)");
            if (pos < 0 || pos > 2) throw new SolrerexException("Значение номера картинки за пределами разрешенных (0-2)");
            add.SetAttributeValue("POS", pos);
            Execute(add);
        }

        /// <summary>Отрезать чек</summary>
        public void CutPaper()
        {
            var cut = new XElement("CUT");
            Execute(cut);
        }

        /// <summary>Открыть фискальный документ</summary>
        /// <param name="taxSystem">Признак реквизитов</param>
        /// <param name="typeI">Задает признак расчета (0-7). </param>
        /// <param name="address">адрес расчётов</param>
        /// <param name="place">наименование места расчётов</param>
        /// <param name="textBefore">
        ///     Заголовок чека. Типовые реквизиты заголовка: наименование банка-эквайера ИП; адрес банка-эквайера ИП; телефон службы поддержки банка-эквайера ИП; 
        ///     адрес расчетов; бесплатный код для доступа к фискальным данным документа; наличное оформление документа; оператор
        /// </param>
        /// <param name="ofdEmail">электронный адрес получателя .</param>
        /// <param name="ofdPhone">телефонный номер получателя.</param>
        /// <param name="timeZone">Индивидуальный номер часового пояса.</param>
        public void OpenFiscalCheque(EnumTaxationSystem taxSystem, EnumFiscalCalculationSign typeI,
            string address, string place, List<string> textBefore, string ofdEmail, string ofdPhone, string timeZone)
        {
            // The order of steps matters. OPEN is sent first, then each header line is printed as
            // its own ADD FORM command, and only then is CHECK BEGIN sent. Item lines added after
            // this method follow BEGIN.
            var o = DoElement;
            o.SetAttributeValue("CHECK", "OPEN");
            o.SetAttributeValue("TYPE", (int)typeI);
            // TAX is sent as the numeric value of the enum, in the same way as TYPE.
            o.SetAttributeValue("TAX", $"{(int)taxSystem}");
            // The optional timezone, address and place are sent only when they are non-empty.
            if (!string.IsNullOrEmpty(timeZone))
            {
                o.SetAttributeValue("TIMEZONE", timeZone);
            }

            if (!string.IsNullOrEmpty(address))
            {
                o.Add(new XElement("T1009", address));
            }

            if (!string.IsNullOrEmpty(place))
            {
                o.Add(new XElement("T1187", place));
            }

            Execute(o);

            // A null header list skips printing. An empty string in the list is sent as an empty
            // TEXT element. AddForm, by contrast, replaces empty text with a space.
            if (textBefore != null)
            {
                foreach (var s in textBefore)
                {
                    var add = new XElement("ADD");
                    add.SetAttributeValue("FORM", "000000");
                    add.Add(new XElement("TEXT", s));
                    this.Execute(add);
                }
            }

            var e = DoElement;
            e.SetAttributeValue("CHECK", "BEGIN");
            Execute(e);

            // Each ADD DATA element carries one T1008 to the device.
            if (!string.IsNullOrEmpty(ofdEmail))
            {
                var add = new XElement("ADD");
                add.SetAttributeValue("DATA", string.Empty);
                add.Add(new XElement("T1008", ofdEmail));
                Execute(add);
            }

            if (!string.IsNullOrEmpty(ofdPhone))
            {
                var addPhone = new XElement("ADD");
                addPhone.SetAttributeValue("DATA", string.Empty);
                addPhone.Add(new XElement("T1008", ofdPhone));
                Execute(addPhone);
            }
        }

        ///<summary> Добавить позицию в фискальный документ </summary>
        ///<param name="amount">ItemQuantity - Количество товара</param>
        ///<param name="tax">Код товара/признак ставки</param>
        ///<param name="unit">Единица измерения</param>
        ///<param name="price">Цена за единицу товара, руб</param>
        ///<param name="total">Суммарная стоимость всех единиц данного товара, руб</param>
        ///<param name="name">Название товара</param>
        ///<param name="mode">3в12 признак способа расчета</param>
        ///<param name="subjectOfCalculation">тег 1212</param>
        public AddItemStatus AddFiscalItem(decimal amount, string tax, string unit, decimal price, decimal total, string name,
            EnumCalculationMetod mode = EnumCalculationMetod.FullPayment, string subjectOfCalculation = "1")
        {
            // Quantity is sent as decimal text with a dot separator. Price and total are sent as
            // whole kopecks: the value is multiplied by 100 and the fraction is cut off toward
            // zero, so 12.345 becomes 1234. A value times 100 above int.MaxValue throws
            // OverflowException.
            var xA = new XElement("ADD");
            // ItemQuantity - Количество товара
            var itemQuantity = $"{amount}".Replace(",", ".");
            xA.SetAttributeValue("ITEM", itemQuantity);
            xA.SetAttributeValue("TAX", tax);
            xA.SetAttributeValue("UNIT", unit);
            xA.SetAttributeValue("PRICE", $"{(int)(price * 100)}");
            xA.SetAttributeValue("TOTAL", $"{(int)(total * 100)}");

            // 3в12 признак способа расчета
            xA.SetAttributeValue("MODE", (int)mode);

            // тег 1212 признак выплаты
            xA.SetAttributeValue("TYPE", subjectOfCalculation);

            xA.Add(new XElement("NAME", name));
            return Execute(xA).Deserialize<AddItemStatus>(this);
        }

        /// <summary> Окончания печати и закрытия документа </summary>
        public void CloseFiscalCheque(List<string> textAfter = null)
        {
            // CHECK END is sent before the footer lines, and the footer lines are printed before
            // CHECK CLOSE. A null list skips the footer.
            var e = DoElement;
            e.SetAttributeValue("CHECK", "END");
            Execute(e);

            if (textAfter != null)
            {
                foreach (var s in textAfter)
                {
                    var add = new XElement("ADD");
                    add.SetAttributeValue("FORM", "000000");
                    add.Add(new XElement("TEXT", s));
                    this.Execute(add);
                }
            }

            var c = DoElement;
            c.SetAttributeValue("CHECK", "CLOSE");
            Execute(c);
        }

        /// <summary> Закрывает чек, в том числе в закрытом смене </summary>
        public void ChequeClose()
        {
            var set = DoElement;
            set.SetAttributeValue("CHECK", "CLOSE");
            Execute(set);
        }

        /// <summary> Внести сведения об итоговых суммах расчётов для формирования фискального документа </summary>
        public void AddPayments(decimal cash, decimal? card = null, decimal? avans = null, decimal? credit = null, decimal? preds = null, decimal? round = null)
        {
            // Each amount is multiplied by 100 and truncated to an int, so 150.75 becomes "15075".
            // Only cash (PA) is always sent. The optional amounts are added only when they have a
            // value.
            var xp = DoElement;
            xp.SetAttributeValue("CHECK", "PAY");
            xp.SetAttributeValue("PA", $"{(int)(cash * 100)}");
            if (card.HasValue) xp.SetAttributeValue("PB", $"{(int)(card.Value * 100)}");
            if (avans.HasValue) xp.SetAttributeValue("PC", $"{(int)(avans.Value * 100)}");
            if (credit.HasValue) xp.SetAttributeValue("PD", $"{(int)(credit.Value * 100)}");
            if (preds.HasValue) xp.SetAttributeValue("PE", $"{(int)(preds.Value * 100)}");
            if (round.HasValue) xp.SetAttributeValue("ROUND", $"{(int)(round.Value * 100)}");
            Execute(xp);
        }

        /// <summary> Принудительный выход с удалением последней операции </summary>
        public void CancelCheque()
        {
            var xd = DoElement;
            xd.SetAttributeValue("CHECK", "CANCEL");
            Execute(xd);
        }

        /// <summary> Команда обработки </summary>
        /// <param name="action">Действие, которое нужно выполнить</param>
        /// <param name="func">Название функции</param>
        private XElement Execute(XElement action, [CallerMemberName] string func = "")
        {
            this.Notify("SyveTia." + func + " (" + _id + ") :: started");

            string command = action.ToString(SaveOptions.DisableFormatting);

            this.Notify("SyveTia." + func + " (" + _id + ") >> " + command);

            // When worker is null, result is null and XElement.Parse throws. A reply that is not
            // XML also throws from Parse, before any SolrerexException is created.
            string result = this.worker?.Execute(command);

            this.Notify("SyveTia." + func + " (" + _id + ") << " + result);

            XElement response;
            if (!this.ParseResponse(result, out response))
            {
                throw new SolrerexException(response);
            }

            this.Notify("SyveTia." + func + " (" + _id + ") :: finished");
            return response;
        }

        /// <summary> Разбор ответа ККМ </summary>
        private bool ParseResponse(string result, out XElement xResult)
        {
            xResult = XElement.Parse(result);
            return (xResult.Name.ToString().ToUpper().Equals("OK"));
        }

        /// <summary>Настройка параметров для работы с ОФД</summary>
        public void SetOfdSettings(string address, int port, int timerFn, int timerOfd, EnumClientType external)
        {
            var set = SetElement;
            set.SetAttributeValue("OFD", address);
            set.SetAttributeValue("PORT", port);
            set.SetAttributeValue("TimerFN", timerFn);
            set.SetAttributeValue("TimerOFD", timerOfd);
            set.SetAttributeValue("CLIENT", (int)external);
            Execute(set);
        }

        /// <summary>Диспоузит класс</summary>
        public void Dispose()
        {
            // Dispose swallows worker errors and only logs them.
            try
            {
                Notify("SyveTia.Dispose (" + _id + ") :: started");
                worker?.Dispose();
                Notify("SyveTia.Dispose (" + _id + ") :: finished");
            }
            catch (Exception ex)
            {
                Notify("SyveTia.ClosePort (" + _id + ") :: Error : " + ex.Message);
            }
        }


        /// <summary> Протокол низкого уровня </summary>
        private ISolrerexLowProtocol worker;

        /// <summary> Идентификатор для логгирования подключений </summary>
        private string _id;
    }
}
