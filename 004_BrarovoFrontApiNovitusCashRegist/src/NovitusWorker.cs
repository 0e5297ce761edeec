using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Force.Crc32;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Connector;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.Cash;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.CashOut;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.CashRead;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.CashierLogin;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.CashierState;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.CloseInvoice;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.CloseReceipt;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.Control;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.DrawerAction;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.InvoiceCancel;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.InvoiceData;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.NonfiscalData;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.NonfiscalDataResult;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.Payment;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.PaymentAdvance;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.PeriodicalReport;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.Receipt;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.ReceiptCancel;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.Report;
using System.Collections.Generic;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.ErrorMode;
using PaymentType = Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.PaymentType;

// ReSharper disable StringLiteralTypo
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin
{
	/// <summary>
	/// Sends XML commands to the fiscal printer over one port and parses the replies. Every request
	/// runs on the calling thread and blocks for the write, the read and any retries. As a
	/// MarshalByRefObject, it is reached through a proxy when used from another AppDomain.
	/// </summary>
	public class NovitusWorker : MarshalByRefObject
	{
		private PortInterface _port = new PortInterface();
		private SerialPortParams rs232Params;
		private string portName;
		private int baudRate;

		public static int comPortTimeout { get; set; }
		public object[]										  ComunicationParams { private get; set; }
		public ConnectorTypeEnum								CurrentConnectorType {get; set; }

		/// <summary>
		/// Only stores settings; the port is opened by Start.
		/// </summary>
		public NovitusWorker(ConnectorTypeEnum connectorType, string ComPort, int BaudRate)
		{
			CurrentConnectorType = connectorType;
			portName = ComPort;
			baudRate = BaudRate;

			PluginContext.Log.Info(String.Format("NovitusWorker :: Printer configured {0} {1}", ComPort, BaudRate));
		}

		public bool Start()
		{
			// The serial line is fixed at 8 data bits, no parity, one stop bit and no handshake,
			// with DTR and RTS low. Only the port name and baud rate come from the constructor.
			// Each call to Start builds these settings again.
			rs232Params = new SerialPortParams
			{
				BaudRate = baudRate,
				DataBits = 8,
				HandshakeProp = RJCP.IO.Ports.Handshake.None,
				Parity = RJCP.IO.Ports.Parity.None,
				PortName = portName,
				StopBits = RJCP.IO.Ports.StopBits.One,
				Dtr = false,
				Rts = false
			};

			// Passed by position, so the element order is part of the contract with
			// PortInterface.Open.
			ComunicationParams = new object[]								  {
																  rs232Params.BaudRate,
																  rs232Params.DataBits,
																  rs232Params.HandshakeProp,
																  rs232Params.Parity,
																  rs232Params.PortName,
																  rs232Params.StopBits,
																  rs232Params.Dtr,
																  rs232Params.Rts
															  };
			// Returns whatever Open reports; nothing here retries a failed open.
			return _port.Open(CurrentConnectorType, ComunicationParams);
		}

		public bool Stop()
		{
			return _port.Close();
		}

		#region IDisposable Support

		private bool disposedValue; // To detect redundant calls

		/// <summary>
		/// Runs Stop at most once, and later calls do nothing. There is no finalizer, so the port
		/// closes only through Dispose or Stop.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Stop();
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion

		#region Novitus Functions
		/// <summary>
		/// Wydanie polecenia "Drukuj polecenia i komunikaty o błędach"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#version
		/// 
		/// <returns></returns>
		public GetVersionResult GetVersion()
		{
			GetVersionCommand command = new GetVersionCommand("version", "", "");
			return (Request<GetVersionCommand, GetVersionResult>(command));
		}

		/// <summary>
		/// Wydanie polecenia "Drukuj informacje o urządzeniu"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#deviceinfo
		/// 
		/// <returns></returns>
		public GetDeviceIformationResult GetDeviceInfo()
		{
			GetDeviceIformationCommand command = new GetDeviceIformationCommand("general");
			return (Request<GetDeviceIformationCommand, GetDeviceIformationResult>(command));
		}

		/// <summary>
		/// Wydanie polecenia "Zwróć status urządzenia"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#dle
		/// 
		/// <returns></returns>
		public GetDeviceDLEResult GetDeviceDLE()
		{
			GetDeviceDLECommand command = new GetDeviceDLECommand("dle");
			return (Request<GetDeviceDLECommand, GetDeviceDLEResult>(command));
		}

		/// <summary>
		/// Wydanie polecenia "Zwróć ostatni błąd"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#lasterror
		/// 
		/// <returns></returns>
		public GetLastErrorResult GetLastError()
		{
			GetLastErrorCommand command = new GetLastErrorCommand("get", 0);
			return (Request<GetLastErrorCommand, GetLastErrorResult>(command));
		}

		/// <summary>
		/// Wydanie polecenia "Zwróć status urządzenia z nr kodu"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#dle2
		/// 
		/// <returns></returns>
		public GetDeviceDLE2Result GetDeviceDLE2()
		{
			GetDeviceDLE2Command command = new GetDeviceDLE2Command("dle2");
			return (Request<GetDeviceDLE2Command, GetDeviceDLE2Result>(command));
		}

		/// <summary>
		/// Wydanie polecenia "Sprawdź stan urządzenia"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#enq
		/// 
		/// <returns></returns>
		public GetDeviceENQResult GetDeviceENQ()
		{
			GetDeviceENQCommand command = new GetDeviceENQCommand("enq");
			return (Request<GetDeviceENQCommand, GetDeviceENQResult>(command));
		}

		/// <summary>
		/// Wydanie polecenia "Sprawdź stan urządzenia"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#sto
		/// 
		/// <returns></returns>
		public GetCheckoutResult GetCheckout(string type = null)
		{
			// Every field except type is sent as "?".
			GetCheckoutCommand command = new GetCheckoutCommand("checkout", type, "?", "?", "?", "?", "?", "?", "?", "?", "?", "?", "?", "?");
			return (Request<GetCheckoutCommand, GetCheckoutResult>(command));
		}

		/// <summary>
		/// Wydanie polecenia "Sprawdź stan szuflady kasowej"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#drawer get
		/// 
		/// <returns></returns>
		public GetDrawerStatusResult GetDrawerStatus()
		{
			GetDrawerStatusCommand command = new GetDrawerStatusCommand("drawer");
			return (Request<GetDrawerStatusCommand, GetDrawerStatusResult>(command));
		}

		/// <summary>
		/// Wydanie polecenia "Ustaw tryb silent"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#silent set-get
		/// 
		/// <returns></returns>
		public GetVersionResult SetSilentMode()
		{
			SetSiletnModeCommand command = new SetSiletnModeCommand("set", "silent");
			SetSiletnModeResult result = Request<SetSiletnModeCommand, SetSiletnModeResult>(command);
			return null;
		}

		/// <summary>
		/// Wydanie polecenia "Wydruk raportu dobowego"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#daily
		/// <param name="Date"></param>
		/// <returns></returns>
		public DailyReportResult DailyReport(string Date)
		{
			DailyReportCommand command = new DailyReportCommand("daily", Date);
			DailyReportResult result = Request<DailyReportCommand, DailyReportResult>(command);
			return null;
		}

		/// <summary>
		/// Wydanie polecenia "Wydruk raportu okresowego lub rocznego"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#periodical
		/// <param name="type"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="checkout"></param>
		/// <param name="cashier"></param>
		/// <param name="kind"></param>
		/// <returns></returns>
		public PeriodicReportResult PeriodicReport(string type, string from, string to, int checkout, string cashier, ReportKind kind)
		{
			PeriodicReportCommand command = new PeriodicReportCommand(type, from, to, checkout, cashier, kind);
			PeriodicReportResult result = Request<PeriodicReportCommand, PeriodicReportResult>(command);
			return null;
		}

		/// <summary>
		/// Wydanie polecenia "WPŁATA"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#payin
		/// 
		/// <returns></returns>
		public PayInResult PayIn(decimal amount, string checkout, string cashier)
		{
			PayInCommand command = new PayInCommand("payin", amount, checkout, cashier);
			PayInResult result = Request<PayInCommand, PayInResult>(command);
			return null;
		}

		/// <summary>
		/// Wydanie polecenia "ODCZYT STANU KASY"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#cashread
		/// 
		/// <returns></returns>
		public CashReadResult CashRead(string checkout, string cashier)
		{
			CashReadCommand command = new CashReadCommand("read", checkout, cashier);
			CashReadResult result = Request<CashReadCommand, CashReadResult>(command);
			return null;
		}

		/// <summary>
		/// Wydanie polecenia "WYPŁATA"
		/// </summary>
		/// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#payout
		/// 
		/// <returns></returns>
		public PayOutResult PayOut(decimal amount, string checkout, string cashier)
		{
			PayOutCommand command = new PayOutCommand("payout", amount, checkout, cashier);
			PayOutResult result = Request<PayOutCommand, PayOutResult>(command);
			return null;
		}

        /// <summary>
        /// Wydanie polecenia "Polecenie sterujące - OTWARCIE SZUFLADY"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#drawer,
        /// 
        /// <returns></returns>
        public OpenDrawerResult OpenCashDrawer()
        {
            OpenDrawerCommand command = new OpenDrawerCommand("drawer");
            OpenDrawerResult result = Request<OpenDrawerCommand, OpenDrawerResult>(command);
            return null;
        }

        #region //Fiscal Print

        /// <summary>
        /// Wydanie polecenia "Otwarcie paragonu", "Anulowanie paragonu" oraz "Zamknięcie paragonu"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#receipt
        /// 
        /// <returns></returns>
        public OpenReceiptResult OpenReceipt(string action, string mode)
        {
            OpenReceiptCommand command = new OpenReceiptCommand(action, mode);
            OpenReceiptResult result = Request<OpenReceiptCommand, OpenReceiptResult>(command);
            return null;
        }

        /// <summary>
        /// Wydanie polecenia "Otwarcie paragonu" dla faktury FV, fakturaPro FVPro, faktury korygującej FVK, faktury korygującej FVKPro
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#invoice,
        /// 
        /// <returns></returns>
        public OpenInvoiceResult OpenInvoice(string invoicetype, string action, string invoicenumber, string nip, string description, string paymentName, string paymentDate,
                 string recipient, string issuer, string copies , string margins, string signArea, string customerNameOptions, string sellerNameOptions, string paidLabel, 
                 string sellDate, string buyerLabel, string additionalInfo, CustomerData customerData, OptionData optionData)
        {
            OpenInvoiceCommand command = new OpenInvoiceCommand(invoicetype, action, invoicenumber, nip, description, paymentName, paymentDate, recipient, issuer, copies, margins, 
                 signArea, customerNameOptions, sellerNameOptions, paidLabel, 
                 sellDate, buyerLabel, additionalInfo, customerData, optionData);
            return Request<OpenInvoiceCommand, OpenInvoiceResult>(command);
        }

        /// <summary>
        /// Wydanie polecenia "Zamkniecie paragonu" oraz "Anulowanie paragonu"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#nonfiscal
        /// 
        /// <returns></returns>
        public CloseReceiptResult CloseReceipt(string action, string systemno, 
                                               int checkout, string cashier, decimal total, 
                                               string charge, string nip, string transaction_id, NonFiscalLine line)
        {
            CloseReceiptCommand command = new CloseReceiptCommand(action, systemno,
                                                                  checkout, cashier, total, 
                                                                  charge, nip, transaction_id, line);
            CloseReceiptResult result = Request<CloseReceiptCommand, CloseReceiptResult>(command);
            return null;
        }

        /// <summary>
        /// Wydanie polecenia "Zamkniecie kontenera" oraz "Anulowanie kontenera"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#container
        /// 
        /// <returns></returns>
        public CloseReceiptResult CloseContainer(string action, string systemno,
                                                int checkout, string cashier)
        {
            // The action is wrapped in a container element built by the Create factories rather
            // than in a receipt element.
            CloseContainerCommand command = CloseContainerCommand.Create(
                                            ReceiptContainer.Create(action, systemno, checkout, cashier));
            CloseReceiptResult result = Request<CloseContainerCommand, CloseReceiptResult>(command);
            return null;
        }

        /// <summary>
        /// Wydanie polecenia "Zamkniecie faktury" oraz "Anulowanie faktury"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#invoice
        /// 
        /// <returns></returns>
        public CloseInvoiceResult CloseInvoice(string action, string systemno,
                                               int checkout, string cashier, decimal total,
                                               string buyer)
        {
            CloseInvoiceCommand command = new CloseInvoiceCommand(action, systemno,
                                                                 checkout, cashier, total,
                                                                 buyer);
            CloseInvoiceResult result = Request<CloseInvoiceCommand, CloseInvoiceResult>(command);
            return null;
        }

        /// <summary>
        /// Wydanie polecenia "Pozycja sprzedaży"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#item
        /// 
        /// <returns></returns>
        public AddItemResult AddItem(string name, decimal quantity, string unit, string rate,
                                     decimal price, decimal total, string recipe, decimal charge, string plu, string description,
                                     string action, ItemModifier itemModifier)
        {
            AddItemCommand command = new AddItemCommand(name, quantity, unit, rate, price, total, recipe, charge, plu, description, action, itemModifier);
            AddItemResult result = Request<AddItemCommand, AddItemResult>(command);
            return null;
        }

        /// <summary>
        /// Same as the other overload, but builds the item without a modifier.
        /// </summary>
        public AddItemResult AddItem(string name, decimal quantity, string unit, string rate,
                                     decimal price, decimal total, string recipe, decimal charge, string plu, string description,
                                     string action)
        {
            AddItemCommand command = new AddItemCommand(name, quantity, unit, rate, price, total, recipe, charge, plu, description, action);
            AddItemResult result = Request<AddItemCommand, AddItemResult>(command);
            return null;
        }

        /// <summary>
        /// Wydanie polecenia "Rodzaj płatności"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#payment
        /// 
        /// <returns></returns>
        public AddPaymentResult AddPayment(PaymentType type, PaymentAction action, decimal value, string mode, string curencyName)
        {
            AddPaymentCommand command = new AddPaymentCommand(type, action, value, mode, curencyName);
            AddPaymentResult result = Request<AddPaymentCommand, AddPaymentResult>(command);
            return null;
        }

        /// <summary>
        /// Wydanie polecenia "Zaliczka"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#advance
        /// 
        /// <returns></returns>
        public AddPaymentAdvanceResult AddAdvance(PaymentAdvanceAction action, string description, string ptu, decimal value)
        {
            AddPaymentAdvanceCommand command = new AddPaymentAdvanceCommand(action, description, ptu, value);
            AddPaymentAdvanceResult result = Request<AddPaymentAdvanceCommand, AddPaymentAdvanceResult>(command);
            return null;
        }

        /// <summary>
        /// Wydanie polecenia "Dodaj pojemnik"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#packet
        /// 
        /// <returns></returns>
        public AddPaymentAdvanceResult AddContainer(string action, decimal price, string type, decimal quantity)
        {
            // The container line is sent inside the packet wrapper built by
            // PacketContainer.Create.
            PacketContainer command = PacketContainer.Create(
                                        ContainerPacket.Create(action, price, type, quantity));
            AddPaymentAdvanceResult result = Request<PacketContainer, AddPaymentAdvanceResult>(command);
            return null;
        }

        /// <summary>
        /// Wydanie polecenia "Anulowanie paragonu"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#receipt-cancel
        /// 
        /// <returns></returns>
        public CancelReceiptResult CancelReceipt()
        {
            CancelReceiptCommand command = new CancelReceiptCommand("cancel");
            CancelReceiptResult result = Request<CancelReceiptCommand, CancelReceiptResult>(command);
            return null;
        }

        /// <summary>
        /// Wydanie polecenia "Anulowanie FAKTURA"
        /// </summary>
        /// http://www.novitus.pl/wiki/show/Jawne_standardy_wspol#invoice cancel
        /// 
        /// <returns></returns>
        public CancelInvoiceResult CancelInvoice()
        {
            CancelInvoiceCommand command = new CancelInvoiceCommand("cancel");
            CancelInvoiceResult result = Request<CancelInvoiceCommand, CancelInvoiceResult>(command);
            return null;
        }
        #endregion


        #region //CashierLogin
        /// <summary>
        /// Wydanie polecenia "Polecenie logowania/wylogowania kasjera do kasy"
        /// </summary>
        /// 
        /// <returns></returns>
        public CashierLoginResult CashierLogin(string action, int number, string name)
        {
            CashierLoginCommand command = new CashierLoginCommand(action, number, name);
            CashierLoginResult result = Request<CashierLoginCommand, CashierLoginResult>(command);
            return null;

        }

        /// <summary>
        /// Wydanie polecenia "Polecenie logowania/wylogowania kasjera do kasy"
        /// </summary>
        /// 
        /// <returns></returns>
        public CashierStateResult CashierState()
        {
            CashierStateCommand command = new CashierStateCommand("state");
            return Request<CashierStateCommand, CashierStateResult>(command);

        }

        #endregion

        #region //Print Non fiscal text line

        /// <summary>
        /// Wydanie polecenia "Wydruk tekstu niefiskalnego"
        /// </summary>
        /// 
        /// <returns></returns>
        public AddNonFiscalPrintResult PrintText(List<Lines> textLine)
        {
            AddNonFiscalPrintCommand command = new AddNonFiscalPrintCommand(textLine);
            AddNonFiscalPrintResult result = Request<AddNonFiscalPrintCommand, AddNonFiscalPrintResult>(command);
            return null;
        }

        #endregion

        #endregion

        /// <summary>
        /// Обчислення контрольної суми (CRC-32)
        /// </summary>
        /// <sum>
		/// 00000000h start calculate
		/// all bytes after '<'
		/// To all frames appending terminator.byte n
		/// Checksum calculation
		/// 00000000h return CRC-32
		/// 
		/// Description
		/// Input data read from next byte after header (< ).
		/// Each next input byte is:
		///		a)calculated xor with 1 Byte of calculated value Byte2(Hi) << Byte3,Byte1(Lo)
		///		b)theresult is treated a trc32tab table(array) index where 32bit value is next bytes od trc32tab
		///		c)calculated value >> 8 (right shirt) where void byte is filled by '0'
		///		d) from value Byte2(Hi) << Byte3, Byte1(Lo) is subtructed the value of index from trctab and this is the final value fro this step of calculation
		/// When max number of input bytes  is read result od calculation is ended and value of trc32tab is returned as computed.
		///		b²)Result value is full(0FFFFFFFh) xor to value od caculated Byte2(Hi) << Byte3, Byte1(Lo) 
		/// </sum>
		/// <param name="command"></param>
		/// <returns></returns>
		public string crcCalc(string command)
        {
            // Text is encoded with the Windows-1250 code page before hashing. Every character of
            // command is hashed, including any leading '<'.
            var bytes = System.Text.Encoding.GetEncoding(1250).GetBytes(command);
            // Format "X8" pads to eight digits. For example, 0x1A2B3C4D gives "1a2b3c4d" and
            // 0x000ABCDE gives "000abcde". The result is always lowercase.
            var crc32 = Crc32Algorithm.Compute(bytes);

            //convert bytes to hex value
            return crc32.ToString("X8").ToLower();
        }

        public bool PortIsOpened => _port.PortIsOpened;

        /// <summary>
        /// Konwersja na format znany dla drukarki fiskalnej
        /// </summary>
        /// <typeparam name="TCommand"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="command"></param>
        /// <returns></returns>
        TResult Request<TCommand, TResult>(TCommand command) where TResult : CommandResultBase, new()
		{
            PluginContext.Log.StartMethod("TCommand is", command);

            const int errOutcomeDelay = 1000;
            const int requestTries = 3;
			var requestControl = 0;

			TResult result = null;
            var response = string.Empty;
			var request = string.Empty;

            try
            {
                // Escaped ampersands are restored to a raw '&'. Every tag boundary gets a newline,
                // so "<a><b>" is sent as "<a>\n<b>".
                request = Utils.SerializeXml(command).Replace("&amp;", "&").Replace("><", ">\n<");

                // Only the first matching branch runs, so the order of these checks matters. Each
                // Replace acts on every " />" in the request, not only the root element.
                if (request.Contains("<info "))
                {
                    request = request.Replace(" />", "></info>");
                }
                else if (request.Contains("<deviceinfo "))
                {
                    // Here the tag stays self-closing; only the space before "/>" is removed.
                    request = request.Replace(" />", "/>");
                }
                else if (request.Contains("<dle2 "))
                {
                    // The serialized dle2 content is discarded, and this fixed packet is always
                    // sent instead.
                    request = "<packet>\n" + "<dle2/>\n" + "</packet>";
                }
                else if (request.Contains("<control "))
                {
                    request = request.Replace(" />", "></control>");
                }
                else if (request.Contains("<receipt action=\"begin\""))
                {
                    request = request.Replace(" />", "></receipt>");
                }
                else if (request.Contains("<cash action"))
                {
                    request = request.Replace(" />", "></cash>");
                }

                // An InvalidOperationException from the write (port closed or not open) is
                // logged and passed on, so no reply is read or faked for a command not sent. Any
                // other exception from serialization or writing also leaves the method.
                _port.WriteStr(request);
                // Short fixed pause between the write and the first read.
                Thread.Sleep(10);
            }
            catch (InvalidOperationException ioe)
            {
                PluginContext.Log.DebugError($"NovitusWorker: write to Port Error :: {ioe.Message}");
                throw;
            }

            // poniżej trzy próby uzyskania poprawnej odpowiedzi od portu w trzech iteracjach z przerwami na x/1000 sekundy
            while (requestControl < requestTries)
            {
                try
                {
                    // No reply is read for the commands listed here. A fixed empty packet is
                    // parsed instead, so the port is not read at all for them. Matching is by
                    // substring over the whole request, so any request containing "silent" or
                    // "<line>" anywhere, even inside item text, also skips the read.
                    if (request.Contains("<item name") || //Pozycja sprzedaży
                        request.Contains("<invoice invoicetype=\"invoice\" action=\"begin\"") || //Olewa paragony do sprzedaży
                        request.Contains("<receipt action") || //Otwiera paragon zamyka pragon
                        request.Contains("<report type") || //wysyła dane o RAPORCIE
                        request.Contains("<cashier action=log") || //Otwiera, zamyka
                        request.Contains("<cash action") || //Wpłata, wypłata
                        request.Contains("<additional type") || //Dodaje dane dodatkowe do paragonu
                        request.Contains("<invoice action=\"close\"") ||//Olewa paragony do sprzedaży
                        request.Contains("<payment type") ||   //Wykorzystywane podczas przypisywania płatności
                        request.Contains("<discount value") ||  //Wykorzystywane podczas przypisywania zniżki
                        request.Contains("<line type") || // Wykorzystywane przy wydruku niefiskalnym
                        request.Contains("<container") || // Wykorzystywane przy wydruku niefiskalnym opakowania szklane
                        request.Contains("<line>") ||
                        request.Contains("silent")||
                        request.Contains("<control action") // Jest terminator 203 na początku zamykania pakietu i później przychodzi terminator 204
                        )
                    {
                        response = "<packet></packet>";
                    }
                    else
                    {
                        // The command is written only once, before the loop. A retry only reads
                        // the port again and never resends. comPortTimeout is static, so every
                        // worker shares one read timeout.
                        var responseStr = _port.ReadByteData(comPortTimeout);
                        response = ConvertByteArrayToString(responseStr);
                        PluginContext.Log.DebugInfo("Response from Printer", response);
                    }
                    CheckAndThrowProviderException(response);
                    // A reply that fails to deserialize counts as a failed try, just like a read
                    // error.
                    result = Utils.DeserializeXml<TResult>(new TResult().Preformat(response));
                }
                catch (Exception ex)
                {
                    requestControl++;
                    // Logging is wrapped so that an InvalidOperationException from the logger does
                    // not end the retry loop.
                    try
                    {
                        PluginContext.Log.Warn($"NovitusWorker: try {requestControl} failed");
                        PluginContext.Log.Warn($"NovitusWorker: {ex.Message}");
                    }
                    catch (InvalidOperationException ioe)
                    {
                        PluginContext.Log.Error($"NovitusWorker: write to Port Error :: {ioe.Message}");
                    }

                    System.Threading.Thread.Sleep(errOutcomeDelay);
                    continue;
                }

                // Reached only after a reply has passed the check and deserialized, which ends the
                // loop early.
                break;
            }


            PluginContext.Log.FinishMethod();

			return result;
		}

		/// <summary>
		/// Zawiera tłumaczone wyjątków kasowych
		/// </summary>
		/// <param name="response"></param>
		private void CheckAndThrowProviderException(StringBuilder response)
		{
			// Same null rule as the string overload, applied before converting to text.
			if (response == null)
				throw new ArgumentNullException("response");

			CheckAndThrowProviderException(response.ToString());
		}
		/// <summary>
		/// Zawiera tłumaczone wyjątków kasowych
		/// </summary>
		/// <param name="response"></param>
		private void CheckAndThrowProviderException(string response)
		{
			// Only a null response is rejected here. Any other text passes, and the reply content
			// is judged only by deserialization.
			if (response == null)
				throw new ArgumentNullException("response");

            return;
        }
		/// <summary>
		/// Decoded with the Windows-1250 code page, as requests are encoded. A null array throws.
		/// </summary>
		public string ConvertByteArrayToString(byte[] bytes)
		{
            Encoding enc = Encoding.GetEncoding(1250);
            return enc.GetString(bytes);
		}
	}
}
