/*
 * Adapts the front-office cash-register interface to a Shtrih fiscal register. Start reads the
 * connection, password and FFD settings, builds the strategy and the printer, and caches the font
 * widths and the registered taxation systems that later jobs rely on. Every job except the status
 * and data readers goes through Run, which checks the link with a short status request, may cancel
 * an open receipt and then calls the job; the job drives _printer and ends with
 * GetCashRegisterDataExt. Receipts and corrections share AddCashierAndCustomer and AddSales, and
 * markup goes through PrintDocument and PrintLine, which trim lines to the cached font widths.
 * Start must succeed before any job, because _state, _strategy and _printer are shared by Start,
 * Stop, RemoveDevice and Run.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    using Brarovo.Front.Api.Data.Device;
    using Brarovo.Front.Api.Data.Device.Results;
    using Brarovo.Front.Api.Data.Device.Settings;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.Data.Security;
    using Brarovo.Front.Api.Data.View;
    using Brarovo.Front.Api.Devices;
    using Brarovo.Front.Api.Exceptions;
    using Brarovo.Front.Api.UI;
    using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory;
    using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses;
    using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;

    /// <summary>
    /// Register of the universal Shtrih driver: every job runs through the Shtrih layer
    /// (ShtrihStrategy picks the model's IShtrihPrinter at Start). The printer exists only between
    /// Start and Stop; device and link errors become DeviceException with their text.
    /// </summary>
    internal sealed class StCashRegister : IFfdCashRegister
    {
        /// <summary>
        /// Used as DeviceName in every log line and message of this class.
        /// </summary>
        public const string DeviceFriendlyName = "ККТ ШТРИХ";

        // Money register 241: cash in the drawer.
        private const byte CashRegisterNumber = 241;

        private readonly Guid _deviceId;
        /// <summary>
        /// Replaced by Setup; the Settings property wraps whatever this field holds at the moment
        /// of each read.
        /// </summary>
        private CashRegisterSettings _cashRegisterSettings;
        /// <summary>
        /// Read at Start from the debug setting; it gates the Debug log calls.
        /// </summary>
        private bool _debug;
        /// <summary>
        /// Owns the connection; disposed and cleared on Stop, RemoveDevice, a failed Start and a
        /// repeated Start.
        /// </summary>
        private ShtrihStrategy _strategy;
        /// <summary>
        /// Null until Start succeeds and again after Stop; CheckStarted tests it to tell whether
        /// the device is running.
        /// </summary>
        private IShtrihPrinter _printer;
        /// <summary>
        /// Font number to line width, filled at Start; while it is empty, FontWidth gives 0 and
        /// PrintLine sends text untrimmed.
        /// </summary>
        private Dictionary<int, int> _fonts = new Dictionary<int, int>();
        /// <summary>
        /// Read from the device at Start; GetTaxType chooses only among its active entries.
        /// </summary>
        private List<TaxTypeAdapter> _taxTypes = new List<TaxTypeAdapter>();
        /// <summary>
        /// Name of the default FFD choice in the settings, "1.2" when none is chosen; it is only
        /// compared by IsFfd12.
        /// </summary>
        private string _ffdVersion;
        /// <summary>
        /// Reported by GetDeviceInfo; Ready after Start or after a successful link check in Run,
        /// Idle after Stop or a failed link.
        /// </summary>
        private State _state = State.Idle;

        /// <summary>
        /// Does not connect: the device stays Idle with no printer until Start.
        /// </summary>
        public StCashRegister(Guid deviceId, CashRegisterSettings settings)
        {
            _deviceId = deviceId;
            _cashRegisterSettings = settings;
        }

        /// <summary>
        /// A new wrapper on each access, so it reflects the settings last given to Setup.
        /// </summary>
        private StCashRegisterSettings Settings => new StCashRegisterSettings(_cashRegisterSettings);

        /// <summary>
        /// Looked up by device id on each use; only the shift popups read its friendly name.
        /// </summary>
        private ICashRegisterInfo CashRegisterInfo => PluginContext.Operations.TryGetCashRegisterInfoById(_deviceId);

        /// <summary>
        /// Exact text match: any other version name takes the FFD 1.05 paths.
        /// </summary>
        private bool IsFfd12 => _ffdVersion == "1.2";

        public Guid DeviceId => _deviceId;

        public string DeviceName => DeviceFriendlyName;

        public DeviceInfo GetDeviceInfo()
        {
            // Reports the cached state only; no command is sent to the device.
            return new DeviceInfo { State = _state, Comment = _state.ToString(), Settings = _cashRegisterSettings };
        }

        #region Start and stop

        public void Start()
        {
            PluginContext.Log.Info($"Start ({DeviceName} / {_deviceId}) :: started.");
            // Every failure below, from a settings check to a device read, lands in the one catch
            // that tears the connection down.
            try
            {
                _debug = Settings.DebugMode?.Value ?? false;
                // Only the name of the default entry counts, "LAN" or "RSUSB"; a missing setting
                // or any other name stops the start.
                var connectionType = Settings.ConnectionType?.Values?.FirstOrDefault(x => x.IsDefault)?.Name switch
                {
                    "LAN" => EnumConnectionType.Lan,
                    "RSUSB" => EnumConnectionType.RsUsb,
                    _ => throw new Exception("Неизвестный тип подключения")
                };

                var address = Settings.Address?.Value ?? string.Empty;
                if (string.IsNullOrEmpty(address))
                    throw new Exception("Значение 'LAN-адрес или RS-порт' д.б. заполнено.");

                string portOrSpeed;
                // For LAN the second value is the network port, which must be at least 1; for
                // RS-USB it is the speed name, "115200" when none is chosen.
                if (connectionType == EnumConnectionType.Lan)
                {
                    if ((Settings.LanPort?.Value ?? -1) < 1)
                        throw new Exception("Значение 'LAN-порт' д.б. заполнено");
                    portOrSpeed = ((int)Settings.LanPort.Value.Value).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    portOrSpeed = Settings.RsPortSpeed?.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? "115200";
                }

                _ffdVersion = _cashRegisterSettings.OfdProtocolVersion?.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? "1.2";
                PluginContext.Log.Info($"Start :: {connectionType} = {address}:{portOrSpeed}, ФФД {_ffdVersion}");

                // Releases a strategy left from an earlier Start, so only one connection is held
                // at a time.
                _strategy?.Dispose();
                // Password 30, trace off and LRC check on are used when the settings lack them.
                _strategy = new ShtrihStrategy(connectionType, address, portOrSpeed, (int)(Settings.KktPassword?.Value ?? 30),
                    Settings.KktTrace?.Value ?? false, Settings.LrcCheck?.Value ?? true);
                // From here on every device command goes through _printer.
                _printer = _strategy.SetPrinterType();
                PluginContext.Log.Info($"Start :: модель {_strategy.DeviceModel}, драйвер {_printer.GetType().Name}");

                // Cached so that PrintLine, FontWidth and the driver parameters need no further
                // device reads.
                _fonts = _strategy.GetFontsParameters(_printer);
                PluginContext.Log.Debug(_fonts, _debug);

                // Table 18 (fiscal storage), field 5: the taxation systems of the registration.
                _taxTypes = TaxTypeAdapter.Adapt(_printer.ReadTableAsInteger(18, 1, 5));
                PluginContext.Log.Info("Start :: СНО: " + string.Join(", ", _taxTypes.Where(x => x.Active).Select(x => x.Name)));
                // Ready is set only after every read above has succeeded.
                _state = State.Ready;
            }
            catch (Exception exception)
            {
                // The message goes to the log, to the operator through AddErrorMessage and back to
                // the caller as a DeviceException; the connection is dropped, so CheckStarted
                // fails until the next Start.
                PluginContext.Log.Error("Start (exception) :: " + exception.Message + ".", exception);
                PluginContext.Operations.AddErrorMessage(exception.Message, _cashRegisterSettings?.FriendlyName);
                _strategy?.Dispose();
                _strategy = null;
                _printer = null;
                _state = State.Idle;
                throw new DeviceException(exception.Message);
            }

            PluginContext.Log.InfoFormat("Device: '{0} ({1})' was started", DeviceName, _deviceId);
        }

        public void Stop()
        {
            PluginContext.Log.Debug($"Stop ({DeviceName} / {_deviceId}) :: started.", _debug);
            // After this _printer is null, so every job throws DeviceNotStartedException until
            // Start runs again.
            RemoveDevice();
            _state = State.Idle;
        }

        public void Setup(DeviceSettings newSettings)
        {
            // The cast below throws InvalidCastException for settings of another type, and nothing
            // is applied then.
            if (newSettings == null)
                throw new ArgumentNullException(nameof(newSettings));

            // Connection values take effect on the next Start.
            _cashRegisterSettings = (CashRegisterSettings)newSettings;
            PluginContext.Log.Debug($"Setup ({_cashRegisterSettings.FriendlyName}) :: finished.", _debug);
        }

        public void RemoveDevice()
        {
            // A repeated call changes nothing, as both fields are already null; the state is left
            // for Stop to set.
            _strategy?.Dispose();
            _strategy = null;
            _printer = null;
            PluginContext.Log.Debug($"RemoveDevice ({DeviceName} / {_deviceId}) :: completed.", _debug);
        }

        #endregion

        #region Jobs

        /// <summary>
        /// Opens the receipt, registers each item (unit as tag 2108 and marking code with FFD 1.2),
        /// prints discount lines from OrderCalculator and closes it with the payments by register.
        /// </summary>
        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext, IOperationService operationService)
        {
            PluginContext.Log.DebugJson(chequeTask);
            return Run(nameof(DoCheque), _ =>
            {
                // Resolved first, so an unknown or ambiguous taxation system fails before anything
                // is printed.
                var taxType = GetTaxType(chequeTask);
                // A cancellation is printed as a refund: receipt type 0x02 and operation 2 instead
                // of 0x00 and 1.
                var isRefund = chequeTask.IsRefund || chequeTask.IsCancellation;
                // The text before the receipt prints ahead of OpenCheque; the text after prints
                // inside the open receipt, before CloseCheque.
                PrintDocument(chequeTask.TextBeforeCheque?.Markup);

                _printer.OpenCheque(isRefund ? 0x02 : 0x00);
                AddCashierAndCustomer(chequeTask);
                AddSales(chequeTask.Sales, isRefund ? 2 : 1);
                PrintTotalDiscount(chequeTask.DiscountSum, chequeTask.IncreaseSum);
                PrintDocument(chequeTask.TextAfterCheque?.Markup);

                // Payments are grouped by register; the rounding sum is 0 when the task has none.
                _printer.CloseCheque(GetRegisterPayments(chequeTask), chequeTask.PrepaymentSum, chequeTask.CreditSum,
                    chequeTask.ConsiderationSum, chequeTask.RoundSum ?? 0m, taxType.TaxType);
                return GetCashRegisterDataExt();
            });
        }

        /// <summary>
        /// FFD 1.2 opens a correction receipt (8Dh, 80h..83h) with its items and tags 1173/1174;
        /// FFD 1.05 begins the correction (FF35h). Both close it with the VAT sums of the items.
        /// </summary>
        public CashRegisterResult DoFfd11Correction(Ffd11CorrectionTask task, IUser cashier, IViewManager viewManager)
        {
            PluginContext.Log.DebugJson(task);
            return Run(nameof(DoFfd11Correction), _ =>
            {
                // Same check as in DoCheque, with the correction task passed as a ChequeTask.
                var taxType = GetTaxType(task);
                // Commited maps to 0 and Prescribed to 1; any other reason fails the job through
                // Run.
                var correctionType = task.CorrectionReason switch
                {
                    CorrectionReason.Commited => (byte)0,
                    CorrectionReason.Prescribed => (byte)1,
                    _ => throw new ArgumentOutOfRangeException()
                };
                var checkType = task.DocumentType switch
                {
                    CorrectionDocumentType.Receipt => 0,
                    CorrectionDocumentType.Spend => 1,
                    CorrectionDocumentType.CashReceiptRegistry => 2,
                    CorrectionDocumentType.CashSpendRegistry => 3,
                    _ => throw new ArgumentOutOfRangeException()
                };
                // A refund or cancellation turns receipt 0 into 2 and spend 1 into 3; the registry
                // types 2 and 3 stay as they are.
                if (task.IsRefund || task.IsCancellation)
                    checkType = checkType == 0 ? 2 : checkType == 1 ? 3 : checkType;
                // Calculation sign 1 income, 2 income return, 3 expense, 4 expense return.
                var calculationSign = (byte)(checkType == 0 ? 1 : checkType == 1 ? 3 : checkType == 2 ? 2 : 4);

                // For example, a spend refund gives checkType 3, so the receipt opens as 0x83 with
                // calculation sign 4; a plain receipt gives checkType 0, type 0x80 and sign 1.
                if (IsFfd12)
                {
                    _printer.OpenCheque(0x80 + checkType);
                    AddCashierAndCustomer(task);
                    _printer.AddTlv(1173, correctionType, true);
                    var basis = new List<byte>();
                    // Tag 1174 nests two TLVs: 1178 holds the document date as seconds since
                    // 1970-01-01 in four bytes, and 1179 holds the document number in CP1251,
                    // empty when it is missing.
                    basis.AddRange(Tlv(1178, BitConverter.GetBytes((uint)(ParseDocumentDate(task.DocumentDate) - new DateTime(1970, 1, 1)).TotalSeconds)));
                    basis.AddRange(Tlv(1179, (task.DocumentNumber ?? string.Empty).ConvertToCp1251()));
                    _printer.AddTlv(1174, basis.ToArray(), true);
                    // The items are registered under the calculation sign, so a correction of a
                    // spend refund adds them with operation 4.
                    AddSales(task.Sales, calculationSign);
                }
                else
                {
                    // With FFD 1.05 no items or tags are sent; only the sums below reach the
                    // device.
                    _printer.BeginCorrectionCheque();
                }

                // Missing item sums count as 0; the total is the correction sum and the base for
                // the cash limit below.
                var itemsSum = task.Sales.Sum(x => x.Sum ?? 0m);
                // The card total limits cash: items of 1000 with 300 by card and no other payments
                // leave 700, so a cash payment of 800 is sent as 700, and the result never falls
                // below 0.
                var card = task.CardPayments?.Sum(x => x.Sum) ?? 0m;
                // Change is not given on a correction: cash is cut to what the items leave.
                var cash = Math.Max(0m, Math.Min(task.CashPayment, itemsSum - card - task.PrepaymentSum - task.CreditSum - task.ConsiderationSum));
                // Indexed by tax id, as GetVatSums builds it.
                var vat = GetVatSums(task.Sales);
                // When EnableNewTaxes2026 is set, the sums of tax ids 1 and 5 move from their
                // usual arguments, which then get 0, to the last two arguments of CloseCorrection.
                var new2026 = Extensions.EnableNewTaxes2026;
                _printer.CloseCorrection(correctionType, calculationSign, itemsSum, cash, card, task.PrepaymentSum, task.CreditSum,
                    task.ConsiderationSum, new2026 ? 0m : vat[1], vat[2], vat[3], vat[4], new2026 ? 0m : vat[5], vat[6], vat[7], vat[8],
                    vat[9], vat[10], taxType.TaxType, new2026 ? vat[1] : 0m, new2026 ? vat[5] : 0m);
                return GetCashRegisterDataExt();
            });
        }

        public void DoFfd10Correction(Ffd10CorrectionTask task, IUser cashier, IViewManager viewManager)
        {
            // FFD 1.0 corrections are rejected at once and never reach the device.
            throw new NotSupportedException();
        }

        public CashRegisterResult DoOpenSession(OpenSessionTask openSessionTask, IUser cashier, IViewManager viewManager)
        {
            return Run(nameof(DoOpenSession), status =>
            {
                // Any mode other than ClosedShift is reported as an open shift: the operator sees
                // a popup and the current data comes back without an error.
                if (status.Mode != EnumKktMode.ClosedShift)
                {
                    viewManager.ShowOkPopup(CashRegisterInfo.FriendlyName, "Смена на ККТ уже открыта.");
                    return GetCashRegisterDataExt();
                }

                // The name is written before OpenSession so that the document printed by it
                // carries the name.
                SetCashier(status, openSessionTask.CashierName);
                _printer.OpenSession();
                return GetCashRegisterDataExt();
            });
        }

        public CashRegisterResult DoXReport(XReportTask xReportTask, IUser cashier, IViewManager viewManager)
        {
            return Run(nameof(DoXReport), status =>
            {
                // No shift check is made here; the report runs in whatever mode the status shows.
                SetCashier(status, xReportTask.CashierName);
                _printer.PrintReportWithoutCleaning();
                return GetCashRegisterDataExt();
            });
        }

        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask zReportTask, IUser cashier, IViewManager viewManager)
        {
            return Run(nameof(DoZReport), status =>
            {
                // An already closed shift needs the operator to confirm; nothing is then printed.
                if (status.Mode == EnumKktMode.ClosedShift)
                {
                    // Cancel throws, and Run turns it into a DeviceException with this text;
                    // Continue returns the current data as a success.
                    if (!viewManager.ShowOkCancelPopup(CashRegisterInfo.FriendlyName, "Смена на ККТ уже закрыта.", "Продолжить", "Прервать"))
                        throw new Exception("Операция закрытия смены прервана пользователем");
                    return GetCashRegisterDataExt();
                }

                SetCashier(status, zReportTask.CashierName);
                _printer.PrintReportWithCleaning();
                return GetCashRegisterDataExt();
            });
        }

        public CashRegisterResult DoPayIn(PayInTask payInTask, IUser cashier, IViewManager viewManager)
        {
            return Run(nameof(DoPayIn), _ =>
            {
                // The sum goes to the device unchanged; because the job is fiscal, an open receipt
                // is cancelled before the cash income.
                _printer.CashIncome(payInTask.Sum);
                return GetCashRegisterDataExt();
            });
        }

        public CashRegisterResult DoPayOut(PayOutTask payOutTask, IUser cashier, IViewManager viewManager)
        {
            return Run(nameof(DoPayOut), _ =>
            {
                // Same flow as DoPayIn, with a cash outcome.
                _printer.CashOutcome(payOutTask.Sum);
                return GetCashRegisterDataExt();
            });
        }

        public CashRegisterResult PrintText(PrintTextTask printTextTask, IUser user, IViewManager vm)
        {
            return Run(nameof(PrintText), _ =>
            {
                // A missing document prints nothing, but EndNonFiscalDocument is still sent.
                PrintDocument(printTextTask.Document?.Markup);
                _printer.EndNonFiscalDocument();
                return GetCashRegisterDataExt();
            });
        }

        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager)
        {
            // No command is sent; because Run is skipped, a stopped device gives the empty result
            // rather than an exception.
            return GetCashRegisterDataExt();
        }

        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            // Not a fiscal job, so an open receipt is left as it is; the drawer number is 0 when
            // it is not set.
            Run(nameof(OpenDrawer), _ =>
            {
                _printer.OpenDrawer((int)(Settings.KktCashDrawerNo?.Value ?? 0));
                return true;
            }, false);
        }

        public bool IsDrawerOpened()
        {
            // The answer comes from the drawer flag of the short status that Run has already read;
            // no further command is sent.
            return Run(nameof(IsDrawerOpened), status => status.Flags.HasFlag(EnumKkmFlags.CashDrawer), false);
        }

        public CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task, IUser cashier)
        {
            return Run(nameof(CheckFfd12Marking), _ =>
            {
                // Same choice as in AddSales: the FFD 1.2 marking code first, then the commodity
                // mark.
                var markingCode = GetMarkingCode(task.ChequeSale) ?? throw new Exception("Нет кода маркировки");
                var status = _printer.CheckMarkingCode(markingCode);
                // The code is only checked here: it is taken back from the fiscal storage.
                _printer.AcceptMarkingCode(false);
                // Gives the first byte of a TLV value, or null when the tag is absent or its value
                // is empty.
                int? Tag(ushort tag) => status.TlvList.TryGetValue(tag, out var value) && value.Length > 0 ? value[0] : (int?)null;
                return new CheckFfd12MarkingResult
                {
                    IsOnlineValidationError = status.EnumOnlineCheckResponseCode != EnumOnlineCheckResponseCode.Success,
                    OnlineValidationErrorDescription = status.EnumOnlineCheckResponseCode.GetEnumMemberValue(),
                    ItemProcessCode = Tag(2005),
                    MarkingCodeType = (int)status.EnumMarkingCodeType,
                    MarkingParseResult = Tag(2105),
                    LocalValidateResult = (int)status.EnumLocalCheckStatus,
                    OnlineValidateResult = status.MarkingCodeCheckResult.HasValue ? (int)status.MarkingCodeCheckResult.Value : (int?)null,
                    ItemStatusCode = Tag(2109)
                };
            }, false);
        }

        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask getCashRegisterStatusTask)
        {
            // Does not use Run: it never throws and never cancels receipts, and it reports
            // failures inside the result.
            var errorCode = 0;
            var extendedStatus = string.Empty;
            IShortEcrStatusResponse status = null;
            IFullEcrStatusResponse full = null;
            IFnStatusResponse fn = null;
            IShiftStatusResponse shift = null;
            decimal? cash = null;
            try
            {
                // The reads run in order, and a failure stops the rest: later values stay null and
                // are reported empty, while the earlier ones are still returned.
                CheckStarted();
                status = _printer.GetShortEcrStatus();
                full = _printer.GetFullEcrStatus();
                fn = _printer.GetFnStatus();
                shift = _printer.GetFnGetCurrentSessionParams();
                cash = _printer.GetMoneyRegistrer(CashRegisterNumber);
            }
            catch (Exception exception)
            {
                // Every failure, a stopped device included, is reported as 999 with the exception
                // text.
                errorCode = 999;
                extendedStatus = exception.Message;
                PluginContext.Log.Error($"GetCashRegisterStatus ({DeviceName} / {_deviceId}) :: {exception.Message}", exception);
            }

            // The register time is the full status date plus its time; the session status is 9
            // when no short status was read.
            return new CashRegisterStatus
            {
                ErrorCode = errorCode,
                ExtendedStatus = extendedStatus,
                StatusBarInfo = errorCode == 0 ? "֍" : "‼",
                HaveRegisterDateTime = full != null,
                RegisterDateTime = full == null ? (DateTime?)null : full.Date + full.Time,
                FiscalStorage = fn != null,
                OfdDocumentNumber = (int?)fn?.LastFdNumber,
                SerialNumber = full?.SerialNumber.ToString(CultureInfo.InvariantCulture),
                OfdTaxpayerIdNumber = full?.Inn,
                SessionNumber = shift?.ShiftNumber,
                CashPaymentSum = cash,
                SessionStatus = GetSessionStatus(status)
            };
        }

        public CashRegisterResult GetCashRegisterData()
        {
            // The same data each job returns at its end, read without a link check first.
            return GetCashRegisterDataExt();
        }

        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            // Font widths come from the table read at Start; before Start, or for a font the
            // device did not report, the first known width or 0 is used.
            var ret = new CashRegisterDriverParameters
            {
                CanPrintText = true,
                CanPrintBarcode = true,
                CanPrintLogo = false,
                CanPrintQRCode = true,
                CanUseFontSizes = true,
                Font0Width = FontWidth(Settings.Font0Set),
                Font1Width = FontWidth(Settings.Font1Set),
                Font2Width = FontWidth(Settings.Font2Set),
                IsCancellationSupported = false,
                ZeroCashOnClose = false,
                SupportsPayInAfterSessionClose = false,
                IsBillTaskSupported = false,
                NeedToCheckBillNumber = false,
                IsRegisterStatusSupported = true,
                PrintNonFiscalPrepayCheque = true,
                IsCustomDuplicateCheckSupported = false,
                PrintDetailedChequeWithPrepay = true
            };
            PluginContext.Log.DebugJson(ret);
            return ret;
        }

        public QueryInfoResult GetQueryInfo()
        {
            // These codes must match the cases of DirectIo; any other code gets an empty result
            // there.
            return new QueryInfoResult(new List<SupportedCommand>
            {
                new SupportedCommand("PrintLastCheque", "Печать копии последнего чека"),
                new SupportedCommand("ContinuePrint", "Продолжить печать"),
                new SupportedCommand("Beep", "Гудок"),
                new SupportedCommand("SetDateTime", "Установить дату и время ККТ"),
                new SupportedCommand("CancelCheque", "Аннулировать открытый чек"),
                new SupportedCommand("CancelFnDocument", "Отменить документ в ФН")
            }, false);
        }

        public DirectIoResult DirectIo(DirectIoTask directIoTask, IUser user, IViewManager vm)
        {
            // Not fiscal, so an open receipt survives the link check and the CancelCheque command
            // can act on it.
            return Run(nameof(DirectIo), _ =>
            {
                string done;
                switch (directIoTask.CommandCode)
                {
                    case "PrintLastCheque":
                        _printer.PrintCopy();
                        done = "Выполнена печать копии последнего чека.";
                        break;
                    case "ContinuePrint":
                        _printer.ContinuePrint();
                        done = "Печать продолжена.";
                        break;
                    case "Beep":
                        _printer.Beep();
                        done = "Гудок.";
                        break;
                    case "SetDateTime":
                        // One timestamp is read, so the date and the time are set from the same
                        // moment.
                        var now = DateTime.Now;
                        _printer.SetDate(now);
                        _printer.SetTime(now);
                        done = $"Установлено время {now:yyyy-MM-dd HH:mm:ss}.";
                        break;
                    case "CancelCheque":
                        _printer.CancelCheque();
                        done = "Чек аннулирован.";
                        break;
                    case "CancelFnDocument":
                        _printer.CancelFnDocument();
                        done = "Документ в ФН отменён.";
                        break;
                    default:
                        // An unknown code returns an empty result rather than failing.
                        return new DirectIoResult();
                }

                // Success carries the done text under the key "OK".
                return new DirectIoResult(null, new Dictionary<string, string> { { "OK", done } });
            }, false);
        }

        /// <summary>
        /// Customer display calls are accepted and ignored.
        /// </summary>
        public void CustomerDisplayIdle(TimeSpan timeToIdle)
        {
        }

        public void CustomerDisplayText(CustomerDisplayTextTask task)
        {
        }

        public FiscalTagsResult GetDocumentFiscalTags(GetFiscalTagsTask task, IUser cashier)
        {
            // Reading fiscal tags is not supported and always throws.
            throw new NotSupportedException();
        }

        #endregion

        #region Private functions

        private void CheckStarted()
        {
            // _printer is null before Start, after a failed Start and after Stop or RemoveDevice.
            if (_printer == null)
                throw new DeviceNotStartedException($"Устройство '{DeviceName}' не запущено");
        }

        /// <summary>
        /// Runs one job: checks the link (the short status is handed to the job), cancels a receipt left open (fiscal jobs only), and turns
        /// every failure into a DeviceException with its text. A failed link makes the device Idle.
        /// </summary>
        private T Run<T>(string job, Func<IShortEcrStatusResponse, T> action, bool fiscal = true)
        {
            PluginContext.Log.Info($"{job} ({DeviceName} / {_deviceId}) :: started.");
            // A stopped device fails here with DeviceNotStartedException, before the state is
            // touched.
            CheckStarted();
            IShortEcrStatusResponse status;
            // The link check has its own try, so only a failed status read makes the device Idle;
            // a failing job leaves the state Ready.
            try
            {
                status = _printer.GetShortEcrStatus();
                _state = State.Ready;
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"{job} ({DeviceName} / {_deviceId}) :: {exception.Message}.", exception);
                _state = State.Idle;
                throw new DeviceException(exception.Message);
            }

            try
            {
                // A receipt left open by an earlier job is cancelled, so OpenCheque and the shift
                // commands start without an open document.
                if (fiscal && status.Mode == EnumKktMode.OpenDocument)
                {
                    PluginContext.Log.Warn($"{job} :: открытый документ аннулирован.");
                    _printer.CancelCheque();
                }

                // The job receives the status read before the cancel, so its Mode may still show
                // OpenDocument.
                var result = action(status);
                PluginContext.Log.Info($"{job} ({DeviceName} / {_deviceId}) :: finished.");
                return result;
            }
            catch (DeviceException)
            {
                // DeviceExceptions, such as those from GetTaxType, pass through unwrapped so their
                // text is kept.
                throw;
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"{job} (Exception) :: {exception.Message}.", exception);
                throw new DeviceException(exception.Message);
            }
        }

        /// <summary>
        /// Re-reads the drawer cash, the shift and the fiscal storage; a failure is logged and an
        /// empty result returned.
        /// </summary>
        private CashRegisterResult GetCashRegisterDataExt()
        {
            try
            {
                CheckStarted();
                // Each read follows the one before; a failure in any of them gives the whole empty
                // result, never a failed job.
                var cash = _printer.GetMoneyRegistrer(CashRegisterNumber);
                var shift = _printer.GetFnGetCurrentSessionParams();
                var fn = _printer.GetFnStatus();
                var full = _printer.GetFullEcrStatus();
                // The reported time is the local time of this computer, not that of the register.
                return new CashRegisterResult(cash, null, shift.ShiftNumber, full.SerialNumber.ToString(CultureInfo.InvariantCulture),
                    fn.LastFdNumber.ToString(CultureInfo.InvariantCulture), shift.ReceiptNumber, null,
                    DateTime.Now.ToString(CultureInfo.InvariantCulture), null, fn.FnNumber);
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"GetCashRegisterDataExt ({DeviceName} / {_deviceId}) :: {exception.Message}.", exception);
                return new CashRegisterResult(null, null, null, string.Empty, null, null, null, string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Shift open 1, closed 0, expired (or unknown) 9.
        /// </summary>
        private static int GetSessionStatus(IShortEcrStatusResponse status)
        {
            // An open document also counts as an open shift, and a null status from a failed read
            // falls through to 9.
            return status?.Mode switch
            {
                EnumKktMode.OpenShiftNotExpired => 1,
                EnumKktMode.OpenDocument => 1,
                EnumKktMode.ClosedShift => 0,
                _ => 9
            };
        }

        /// <summary>
        /// The task's taxation system must be registered; with none given, the only registered one
        /// is used.
        /// </summary>
        private TaxTypeAdapter GetTaxType(ChequeTask task)
        {
            // Only active entries count, and their number decides the case when the task names
            // none: two active and none given fail with a count of 2.
            var active = _taxTypes.Where(x => x.Active).ToList();
            if (task.TaxationSystem != null)
            {
                return active.FirstOrDefault(x => x.TaxationSystem == task.TaxationSystem.Value)
                       ?? throw new DeviceException($"СНО '{task.TaxationSystem}' не зарегистрирована в ККТ");
            }

            if (active.Count != 1)
                throw new DeviceException("СНО не указана, а в ККТ их зарегистрировано " + active.Count);
            return active[0];
        }

        /// <summary>
        /// The operator's name (table 2, field 2 of the operator's row) prints on shift documents.
        /// </summary>
        private void SetCashier(IShortEcrStatusResponse status, string cashierName)
        {
            // The operator number from the status selects the table row; an empty name becomes
            // "Кассир", and other names go through TrimLen(64).
            _printer.WriteTable(2, status.OperatorNumber, 2, string.IsNullOrEmpty(cashierName) ? "Кассир" : cashierName.TrimLen(64));
        }

        private void AddCashierAndCustomer(ChequeTask task)
        {
            // Tag 1021 always carries the cashier; tag 1203 is sent only when a taxpayer id is
            // given.
            _printer.AddTlv(1021, string.IsNullOrEmpty(task.CashierName) ? "Кассир" : task.CashierName.TrimLen(64), true);
            if (!string.IsNullOrEmpty(task.CashierTaxpayerId))
                _printer.AddTlv(1203, task.CashierTaxpayerId, true);
            // The email wins over the phone number; with neither, tag 1008 is not sent.
            var customer = string.IsNullOrEmpty(task.OfdEmail) ? task.OfdPhoneNumber : task.OfdEmail;
            if (!string.IsNullOrEmpty(customer))
                _printer.AddTlv(1008, customer, true);
        }

        /// <summary>
        /// Each item goes at the price it was paid at; a discount or increase from OrderCalculator
        /// is printed under it. With FFD 1.2 its unit code follows as tag 2108 and a marking code
        /// is checked, accepted and bound to it. A line of more than one unit whose sum is not
        /// quantity x price goes in two, as in 003: the rest of the quantity at that price and one
        /// unit carrying the remainder, so that the device's line sums add up to the task's.
        /// </summary>
        private void AddSales(IEnumerable<ChequeSale> sales, int operation)
        {
            foreach (var sale in sales)
            {
                var amount = sale.Amount ?? 0m;
                var sum = sale.Sum ?? 0m;
                // OrderCalculator only feeds the discount or increase line printed after the item;
                // the price sent is derived from the sum and the quantity.
                var calculation = OrderCalculator.Calculate(sale.Price ?? 0m, amount, sum);
                PluginContext.Log.Debug($"{sale.Name} :: {calculation}", _debug);
                // A zero quantity sends the whole sum as the price.
                var price = amount == 0m ? sum : Math.Round(sum / amount, 2, MidpointRounding.AwayFromZero);
                // For example, 3 units for 10.00 give a price of 3.33, and 3.33 x 3 = 9.99 is not
                // 10.00, so the parts are 2 at 3.33 and 1 at 10.00 - 6.66 = 3.34; a single unit or
                // an exact product stays one part.
                var parts = amount > 1m && Math.Round(price * amount, 2, MidpointRounding.AwayFromZero) != sum
                    ? new[] { (amount - 1m, price), (1m, sum - Math.Round(price * (amount - 1m), 2, MidpointRounding.AwayFromZero)) }
                    : new[] { (amount, price) };

                // Marking codes are used only with FFD 1.2: checked and accepted before the item
                // lines, bound by AddMarkingCode after them.
                var markingCode = IsFfd12 ? GetMarkingCode(sale) : null;
                if (markingCode != null)
                {
                    var status = _printer.CheckMarkingCode(markingCode);
                    PluginContext.Log.Info(status.ToString());
                    // Accepted with true here, unlike in CheckFfd12Marking, so the code stays with
                    // this receipt.
                    _printer.AcceptMarkingCode(true);
                }

                // The unit name comes from the product, "шт" when unknown; it is null with FFD
                // 1.05, which skips tag 2108.
                var unit = IsFfd12 ? PluginContext.Operations.TryGetProductById(sale.ProductId)?.MeasuringUnit?.Name ?? "шт" : null;
                foreach (var (quantity, partPrice) in parts)
                {
                    // Each part repeats the item's tax id, name and payment sign; only the
                    // quantity and the price differ.
                    _printer.OperationV2(operation, quantity, partPrice, ShtrihHelper.FindTaxId(sale), 1,
                        (sale.Name ?? string.Empty).TrimLen(128).ConvertToCp1251(), 1, GetPaymentTypeSign(sale.TransferType));

                    // Tag 2108 follows each part line, so a split item carries it twice.
                    if (unit != null)
                        _printer.AddTlv(2108, (byte)Measure.GetCodeByMeasureUnitName(unit));
                }

                if (markingCode != null)
                    _printer.AddMarkingCode(markingCode);

                // A discount takes priority over an increase; zero or negative values print
                // nothing.
                if (calculation.DiscountSum > 0m)
                    PrintLine($"  * Скидка {calculation.DiscountSum:0.00} р. ({calculation.DiscountPercent:0.00}%)");
                else if (calculation.IncreaseSum > 0m)
                    PrintLine($"  * Надбавка {calculation.IncreaseSum:0.00} р. ({calculation.IncreasePercent:0.00}%)");
            }
        }

        private void PrintTotalDiscount(decimal? discountSum, decimal? increaseSum)
        {
            // Null sums compare as false and print nothing; a discount wins over an increase.
            if (discountSum > 0m)
                PrintLine($"  * Общая скидка {discountSum.Value:0.00} р.");
            else if (increaseSum > 0m)
                PrintLine($"  * Общая надбавка {increaseSum.Value:0.00} р.");
        }

        private static string GetMarkingCode(ChequeSale sale)
        {
            // An empty or missing FFD 1.2 code falls back to CommodityMark; a null sale or two
            // empty codes give null.
            var code = !string.IsNullOrEmpty(sale?.Ffd12?.MarkingCode) ? sale.Ffd12.MarkingCode : sale?.CommodityMark;
            return string.IsNullOrEmpty(code) ? null : code;
        }

        /// <summary>
        /// Tag 1214: 1 full prepayment ... 4 full payment ... 7 credit payment.
        /// </summary>
        private static int GetPaymentTypeSign(ChequeTransferType transferType)
        {
            // Any transfer type not listed maps to 4.
            return transferType switch
            {
                ChequeTransferType.Prepayment100 => 1,
                ChequeTransferType.Prepayment => 2,
                ChequeTransferType.Advance => 3,
                ChequeTransferType.PartialPaid => 5,
                ChequeTransferType.TransferOnCredit => 6,
                ChequeTransferType.CreditPayment => 7,
                _ => 4
            };
        }

        /// <summary>
        /// Cash goes to register "1"; card payments to their own register "1".."13", else "2".
        /// </summary>
        private Dictionary<string, decimal> GetRegisterPayments(ChequeTask task)
        {
            // Register ids configured in the settings; a card register outside this list is sent
            // to "2".
            var registers = _cashRegisterSettings.FiscalRegisterPaymentTypes.Select(x => x.Id).ToList();
            // Cash always takes key "1", even when it is 0.
            var payments = new Dictionary<string, decimal> { { "1", task.CashPayment } };
            foreach (var card in task.CardPayments ?? new List<ChequePayment>())
            {
                var key = registers.Contains(card.PaymentRegisterId) ? card.PaymentRegisterId : "2";
                // Sums add up per key: cards of 500 on a listed "3" and 200 on an unlisted
                // register give {"1": cash, "3": 500, "2": 200}, and a card on a listed "1" adds
                // to the cash.
                payments[key] = (payments.TryGetValue(key, out var sum) ? sum : 0m) + card.Sum;
            }

            return payments;
        }

        /// <summary>
        /// VAT by tax id 1..10: the tax in the item sums, or the sums themselves at 0 % and without VAT.
        /// </summary>
        private static decimal[] GetVatSums(IEnumerable<ChequeSale> sales)
        {
            // Eleven slots indexed directly by tax id, so FindTaxId must return 0 to 10.
            var vat = new decimal[11];
            foreach (var sale in sales)
            {
                var taxId = ShtrihHelper.FindTaxId(sale);
                // The rate is looked up by the tax id as text; an unknown id gets rate 0, and with
                // it 0 VAT unless the id is 3 or 4.
                var rate = ShtrihHelper.Taxes.FirstOrDefault(x => x.TaxId == taxId.ToString(CultureInfo.InvariantCulture))?.TaxPercent ?? 0m;
                var sum = sale.Sum ?? 0m;
                // For example, 120.00 at 20 % gives 120 x 20 / 120 = 20.00, while ids 3 and 4 add
                // the item sum itself.
                vat[taxId] += taxId == 3 || taxId == 4 ? sum : Math.Round(sum * rate / (100m + rate), 2, MidpointRounding.AwayFromZero);
            }

            return vat;
        }

        private static DateTime ParseDocumentDate(string date)
        {
            // Parsed with the invariant culture; the time part is dropped, and an unreadable date
            // becomes today.
            return DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value) ? value.Date : DateTime.Today;
        }

        private static IEnumerable<byte> Tlv(ushort tag, byte[] value)
        {
            // A two-byte tag and a two-byte length, both in BitConverter's byte order, then the
            // value; a 2-byte value gives 6 bytes.
            return BitConverter.GetBytes(tag).Concat(BitConverter.GetBytes((ushort)value.Length)).Concat(value);
        }

        private int FontWidth(DeviceNumberSetting fontSet)
        {
            // A missing font setting means font 1; a font absent from the table gives its first
            // width, or 0 when the table is empty.
            return _fonts.TryGetValue((int)(fontSet?.Value ?? 1), out var width) ? width : _fonts.Values.FirstOrDefault();
        }

        private byte FontNumber(string tag)
        {
            // "f0" and "f2" pick their own settings; any other tag, "f1" included, uses font 1's
            // setting, and an unset value means font 1.
            var setting = tag == "f0" ? Settings.Font0Set : tag == "f2" ? Settings.Font2Set : Settings.Font1Set;
            return (byte)(setting?.Value ?? 1);
        }

        private void PrintLine(string text, string tag = "f1")
        {
            var font = FontNumber(tag);
            // A font absent from the table gives width 0, and the line is then sent untrimmed.
            var width = _fonts.TryGetValue(font, out var w) ? w : 0;
            _printer.Print(font, EnumPrinterFlags.ReceiptTape, width > 0 ? text.TrimLen(width) : text);
        }

        /// <summary>
        /// Prints the markup: f0/f1/f2 text in the fonts of the settings, line, qrcode, barcode
        /// (EAN-13 without its check digit) and pagecut (feed and cut).
        /// </summary>
        private void PrintDocument(XElement markup)
        {
            // A null markup prints nothing.
            if (markup == null)
                return;

            foreach (var element in markup.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "f0":
                    case "f1":
                    case "f2":
                        // Each line of an f0, f1 or f2 element prints on its own, and empty lines
                        // are kept as blank lines.
                        foreach (var line in element.Value.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
                            PrintLine(line, element.Name.LocalName);
                        break;
                    case "line":
                        // Dashes as wide as the line of the font-1 setting, printed in that font.
                        PrintLine(new string('-', FontWidth(Settings.Font1Set)));
                        break;
                    case "qrcode":
                        // A missing or unknown size gives 4; a missing or unknown correction gives
                        // 2.
                        var size = ((string)element.Attribute("size"))?.ToUpperInvariant() switch
                        {
                            "TINY" => (byte)2,
                            "SMALL" => (byte)3,
                            "LARGE" => (byte)6,
                            "EXTRALARGE" => (byte)8,
                            _ => (byte)4
                        };
                        var correction = ((string)element.Attribute("correction"))?.ToUpperInvariant() switch
                        {
                            "LOW" => (byte)0,
                            "MEDIUM" => (byte)1,
                            "HIGH" => (byte)2,
                            "ULTRA" => (byte)3,
                            _ => (byte)2
                        };
                        _printer.PrintQr(element.Value, size, correction, 1, EnumPrinterFlags.ReceiptTape);
                        break;
                    case "barcode":
                        // Spaces are trimmed first, and only the first 12 characters are sent.
                        _printer.PrintEan13(element.Value.Trim().TrimLen(12));
                        break;
                    case "pagecut":
                        // The feed is 3 when the setting is empty; the paper is cut after it.
                        _printer.PaperScroll((byte)(Settings.PaperScroll?.Value ?? 3), EnumPrinterFlags.ReceiptTape);
                        _printer.CutPaper();
                        break;
                    default:
                        // Unknown elements print their text as an f1 line, and empty ones are
                        // skipped.
                        if (!string.IsNullOrEmpty(element.Value))
                            PrintLine(element.Value);
                        break;
                }
            }
        }

        #endregion
    }
}
