/*
 * Drives a fiscal cash register through the SyveTia worker for the host's IFfdCashRegister
 * contract. Start validates the connection settings, opens the worker and caches what later calls
 * reuse: the printer's fonts, the firmware version, the OFD, OISM and OKP server endpoints and the
 * matching host printer. Most operations first run CheckConnect, clear any unfinished document
 * with CancelCheque and set the cashier, then send their document and return a CashRegisterResult
 * built by GetCashRegisterDataExt. Fiscal documents and marking checks leave data on the device,
 * which is read back in blocks of up to 1000, posted to the OFD or OISM server and loaded back.
 * Device errors arrive as SolrerexException and reach the host as DeviceException, carrying the
 * device code, or 999 for other failures.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.BrariTec.SyveTia;
using Brarovo.Front.Api.BrariTec.SyveTia.Dto;
using Brarovo.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Brarovo.Front.Api.BrariTec {
    /// <summary>
    /// Adapts the SyveTia worker to IFfdCashRegister. The worker exists only between Start
    /// and Stop or RemoveDevice. Many calls are made through ?., so without it they do nothing.
    /// </summary>
    internal sealed class SolrerexCashRegister : IFfdCashRegister {
        /// <summary>
        /// Returned by DeviceName, so it appears in every log line that names the device together
        /// with its id.
        /// </summary>
        public const string DeviceFriendlyName = "ККТ SOLREREX";

        private readonly Guid _deviceId;
        /// <summary>
        /// Setup replaces this object as a whole. Connection and font options are read only in
        /// Start, while PrintText reads the header and footer blank counts on every call.
        /// </summary>
        private CashRegisterSettings _cashRegisterSettings;
        /// <summary>
        /// Set from the EnablePrinterTrace setting in Start. It gates the PluginHelpers.Debug calls
        /// that pass it and the forwarding of worker transmission messages to the log.
        /// </summary>
        private bool _debug;
        /// <summary>
        /// When true, DoCheque prints a surcharge or discount line under each item.
        /// DoFfd11Correction prints those lines whatever this holds.
        /// </summary>
        private bool _printAdditionalText;
        /// <summary>
        /// A worker left from an earlier Start is disposed before a new one is built, and each new
        /// worker's TransmissionEvent is wired to WorkerOnTransmissionEvent.
        /// </summary>
        private SyveTia.SyveTia _worker;
        /// <summary>
        /// Parsed from the GetDeviceExt version string in Start. It is compared against fixed
        /// thresholds to decide the timezone argument, the QR size table, page cutting and whether
        /// pay-in and pay-out documents are sent.
        /// </summary>
        private Version _fwVersion;
        /// <summary>
        /// OFD and OISM endpoints read from the device's own settings in Start. The uploads and the
        /// online marking check pass them to the worker's send calls; if the device returns no
        /// settings they keep their previous values.
        /// </summary>
        private string _ofdAddress;
        private int _ofdPort;
        private string _oismAddress;
        private int _oismPort;
        /// <summary>
        /// Printer status from Start; its paper, font and length values seed the font table.
        /// </summary>
        private GetPrinterStatus _printerStatus;
        /// <summary>
        /// OKP endpoint from Start. SendDataToOkp uses it only when the key status carries no URL,
        /// because a URL's host and port take precedence.
        /// </summary>
        private string _okpAddress;
        private int _okpPort;
        /// <summary>
        /// The host printing device whose friendly name equals the register's. PrintAdditionalData
        /// asks the host to format markup for it.
        /// </summary>
        private IPrintingDeviceInfo _printingDevice;
        /// <summary>
        /// Null until Start picks a type. LanLocal skips the OKP exchange and the OFD/OISM upload.
        /// </summary>
        private EnumConnectionType? _connectionType;
        /// <summary>
        /// This field and the next four cache the last answers from the device.
        /// GetCashRegisterStatus and GetCashRegisterData fetch one only while it is null, and
        /// GetCashRegisterDataExt refreshes all five after each operation, so status calls can show
        /// values from the last operation.
        /// </summary>
        private DeviceInformation _ver;
        private ShiftTotals _shiftData;
        private OfdTransferStatus _ofdStatus;
        private FnState _fnStatus;
        private ShiftState _shiftState;

        /// <summary>
        /// Builds a new wrapper around the current settings object on each access, so it always
        /// reflects the latest Setup.
        /// </summary>
        private SolrerexCashRegisterSettings Settings => new SolrerexCashRegisterSettings(_cashRegisterSettings);

        /// <summary>
        /// Looked up from the host by device id on each access rather than stored.
        /// </summary>
        private ICashRegisterInfo CashRegisterInfo => PluginContext.Operations.TryGetCashRegisterInfoById(_deviceId);

        /// <summary>
        /// Only Start, Stop and CheckConnect move it between Idle and Ready; GetDeviceInfo reports
        /// it.
        /// </summary>
        private State _state = State.Idle;
        /// <summary>
        /// Font table from SolrerexFont.UpdateFonts, keyed by "f0", "f1" and "f2".
        /// PrintAdditionalData takes each entry's Form for text lines and
        /// GetCashRegisterDriverParameters takes its Length as the line width. It is filled only in
        /// Start.
        /// </summary>
        private Dictionary<string, SolrerexFont> SolrerexFont { get; set; }

        /// <summary>
        /// Unit value stored under the dictionary's "иное" key. GetEnumMarkingState falls back to
        /// it when a product's unit name is not in the dictionary.
        /// </summary>
        private readonly string _defaultUnitName = SyveTia.Extensions.UnitDict["иное"];

        /// <summary>
        /// Result with empty values. GetCashRegisterData and GetCashRegisterDataExt return it when
        /// reading the device throws.
        /// </summary>
        private CashRegisterResult oldCashRegisterResult = new CashRegisterResult(null, null, null, string.Empty, null, null, null, string.Empty, string.Empty, string.Empty, null);

        /// <summary>
        /// Only stores the id and settings; no device is contacted until Start.
        /// </summary>
        public SolrerexCashRegister(Guid deviceId, CashRegisterSettings cashRegisterSettings) {
            _deviceId = deviceId;
            _cashRegisterSettings = cashRegisterSettings;
        }

        #region Private functions

        /// <summary>
        /// Uploads the pending OISM documents. It cancels any half-finished export, then in each
        /// round reads the device's export in blocks, posts it to the OISM endpoint, loads the
        /// reply back and asks again how many are pending, until none remain. All errors are logged
        /// and swallowed, so a caller never sees a failed upload.
        /// </summary>
        private void SendDataToOism() {
            try {
                PluginHelpers.Debug(PluginContext.Log, string.Format("SendDataToOism ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
                // A missing worker or a missing answer ends in the generic exception, which the
                // last catch logs.
                var oismStatus = _worker?.GetOismTransferStatus();
                if (oismStatus == null) {
                    throw new Exception("'OISM' not received");
                }
                // A pending count of zero or less returns at once; nothing is cancelled or read.
                if (oismStatus?.Pending < 1)
                    return;
                PluginHelpers.Debug(PluginContext.Log, string.Format("SendDataToOism ({0} / {1}) :: Pending documents {2}.", DeviceName, _deviceId, oismStatus?.Pending), _debug);
                // Clears any export left open by an earlier interrupted round before a new
                // OismBegin.
                _worker?.OismCancel();
                var neededPending = oismStatus.Pending;
                while (neededPending > 0) {
                    // OismBegin returns the size of the data to read for this round; a null
                    // becomes an exception.
                    var oismSize = _worker?.OismBegin() ?? throw new Exception("Size not received");
                    PluginContext.Log.Info($"SendDataToOism :: Total unsent OISM size = {oismSize}");

                    // The export is read in whole blocks of readingSize, then one short block for
                    // the remainder. For a size of 2350, needsRead is 2 and delta is 350: reads
                    // start at 0 and at 1000 with length 1000, then at 2000 with length 350. A
                    // size below 1000 skips the loop and reads only the remainder.
                    int i = 0;
                    int readingSize = 1000;
                    int delta = oismSize % readingSize;
                    int needsRead = oismSize / readingSize;
                    int countBytes = 0;
                    StringBuilder sb = new StringBuilder();
                    string reply;
                    while (i < needsRead * readingSize) {
                        var block = _worker?.OismRead(i, readingSize) ?? throw new Exception("OismRead error");
                        countBytes += block.Length;
                        sb.Append(block.Text);
                        i += readingSize;
                    }
                    if (delta > 0) {
                        var block = _worker?.OismRead(i, delta) ?? throw new Exception("OismRead error");
                        countBytes += block.Length;
                        sb.Append(block.Text);
                    }
                    // OismEnd closes the read before the data is sent. OismLoad then hands the
                    // server's reply back to the device, with half its character count as the
                    // length argument.
                    _worker?.OismEnd();
                    reply = _worker?.GetTryToSendOism(sb.ToString(), _oismAddress, _oismPort);
                    _worker?.OismLoad(reply.Length / 2, reply);
                    // The pending count is reread from the device after each load, and a null
                    // answer counts as zero, which ends the loop.
                    neededPending = _worker?.GetOismTransferStatus()?.Pending ?? 0;
                }

                PluginHelpers.Debug(PluginContext.Log, string.Format("SendDataToOism ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error(
                    $"SendDataToOism (SolrerexException) ({DeviceName} / {_deviceId}) ::  {solrerexException.Message}.",
                    solrerexException);
            } catch (Exception exception) {
                PluginContext.Log.Error($"SendDataToOism (Exception) ({DeviceName} / {_deviceId}) ::  {exception.Message}.", exception);
            }
        }

        /// <summary>
        /// Refreshes the OKP key when the device asks for it: it reads the key request, sends it to
        /// the OKP server and loads the answer into the device. Failures are logged and swallowed,
        /// except that an empty server reply shows an error popup and ends the method.
        /// </summary>
        private void SendDataToOkp(IViewManager viewManager) {
            try {
                PluginHelpers.Debug(PluginContext.Log, string.Format("SendDataToOkp ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
                // A LanLocal connection ends here without contacting the OKP server.
                if (_connectionType == EnumConnectionType.LanLocal) {
                    PluginHelpers.Debug(PluginContext.Log, string.Format("SendDataToOkp ({0} / {1}) :: finished. OKP key should refreshed at MistuPOS side.", DeviceName, _deviceId), _debug);
                    return;
                }
                // The endpoint from Start is the fallback. A non-empty URL in the key status
                // overrides the host and port through Uri, so a malformed URL throws
                // UriFormatException, which the generic catch logs.
                string oldAddress = _okpAddress;
                int oldPort = _okpPort;

                var okpStatus = _worker?.GetOkpKeyStatus();
                if (!string.IsNullOrEmpty(okpStatus?.Url?.Text)) {
                    Uri uri = new Uri(okpStatus.Url.Text);
                    oldAddress = uri.Host;
                    oldPort = uri.Port;
                }

                if (okpStatus == null) {
                    throw new Exception("'OKP' not received");
                }
                // NeedUpdate 1 and 2 both refresh the key, and 2 first tells the cashier that more
                // than 60 days have passed and support must be contacted. Any other value leaves
                // the key alone.
                if (okpStatus?.NeedUpdate == 1 || okpStatus?.NeedUpdate == 2) {
                    if (okpStatus?.NeedUpdate == 2) {
                        viewManager.ShowOkPopup($"{CashRegisterInfo.FriendlyName}", "С момента обновления ключей в ОКП прошло более 60 дней, необходимо обратиться в службу техподдержки!");
                    }
                    // OkpRead returns the request the device built; its text is what the server
                    // receives.
                    var okpData = _worker?.OkpRead() ?? throw new Exception("OkpRead error");
                    var reply = _worker?.GetTryToSendOkp(okpData.Text, oldAddress, oldPort);
                    if (string.IsNullOrEmpty(reply)) {
                        viewManager.ShowErrorPopup("Не получены данные из ОКП!");
                        return;
                    }
                    try {
                        // As with the OFD and OISM loads, the length argument is half the reply's
                        // character count.
                        _worker?.OkpLoad(reply.Length / 2, reply);
                    } catch (SolrerexException solrerexException) {
                        // Error code 448 repeats the whole exchange through recursion. Any other
                        // SolrerexException from OkpLoad ends the method without a log entry.
                        if (solrerexException.ErrorCode == 448) {
                            SendDataToOkp(viewManager);
                        }
                    }
                }
                PluginHelpers.Debug(PluginContext.Log, string.Format("SendDataToOkp ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error(
                    $"SendDataToOkp (SolrerexException) ({DeviceName} / {_deviceId}) ::  {solrerexException.Message}.",
                    solrerexException);
            } catch (Exception exception) {
                PluginContext.Log.Error($"SendDataToOkp (SolrerexException) ({DeviceName} / {_deviceId}) ::  {exception.Message}.", exception);
            }
        }

        /// <summary>
        /// Uploads the device's unsent OFD documents with the same cancel, begin, block-read, end,
        /// send and load cycle as SendDataToOism. It repeats while the device still reports a count
        /// above zero. Errors are logged, not thrown.
        /// </summary>
        private void SendDataToOfd() {
            try {
                PluginHelpers.Debug(PluginContext.Log, string.Format("SendDataToOfd ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
                var ofdStatus = _worker?.GetOfdTransferStatus();
                if (ofdStatus == null) {
                    throw new Exception("'OFD' not received");
                }
                if (ofdStatus?.Count < 1)
                    return;
                // OfdCancel discards any export left open before the first OfdBegin.
                _worker?.OfdCancel();
                var needPending = ofdStatus.Count;
                while (needPending > 0) {
                    var ofdSize = _worker?.OfdBegin() ?? throw new Exception("Size not received");

                    PluginContext.Log.Info($"SendDataToOfd :: Total unsent OFD size = {ofdSize}");

                    // Same block split as the OISM upload. A size of exactly 1000 gives one full
                    // read at offset 0 and no remainder read.
                    int i = 0;
                    int readingSize = 1000;
                    int delta = ofdSize % readingSize;
                    int needsRead = ofdSize / readingSize;
                    StringBuilder sb = new StringBuilder();
                    string reply;
                    int allBytesCount = 0;
                    while (i < needsRead * readingSize) {
                        var block = _worker?.OfdRead(i, readingSize) ?? throw new Exception("OfdRead error");
                        allBytesCount += block.Length;
                        sb.Append(block.Text);
                        i += readingSize;
                    }
                    if (delta > 0) {
                        var block = _worker?.OfdRead(i, delta) ?? throw new Exception("OfdRead error");
                        allBytesCount += block.Length;
                        sb.Append(block.Text);
                    }

                    _worker?.OfdEnd();
                    // The collected text goes to the OFD endpoint read in Start.
                    reply = _worker?.GetTryToSendOfd(sb.ToString(), _ofdAddress, _ofdPort);
                    // A null reply means the server gave no answer. The cashier gets a 20-second
                    // warning with the pending count, and OfdLoad is still called with length 0
                    // and the null reply.
                    if (reply == null) {
                        PluginContext.Operations.AddWarningMessage($"Нет связи с ОФД. Кол-во неотправленных документов - {needPending}",
                            CashRegisterInfo.FriendlyName, TimeSpan.FromSeconds(20));
                    }
                    _worker?.OfdLoad((reply?.Length ?? 0) / 2, reply);
                    // The count is reread after every round; a null status counts as zero and ends
                    // the loop.
                    needPending = _worker?.GetOfdTransferStatus()?.Count ?? 0;
                }

                PluginHelpers.Debug(PluginContext.Log, string.Format("SendDataToOfd ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error(
                    $"SendDataToOfd (SolrerexException) ({DeviceName} / {_deviceId}) ::  {solrerexException.Message}.",
                    solrerexException);
            } catch (Exception exception) {
                PluginContext.Log.Error($"SendDataToOfd (Exception) ({DeviceName} / {_deviceId}) ::  {exception.Message}.", exception);
            }
        }
        #endregion

        public Guid DeviceId => _deviceId;

        public string DeviceName => DeviceFriendlyName;

        /// <summary>
        /// Reports the current Idle/Ready state, its name as the comment and the stored settings.
        /// </summary>
        public DeviceInfo GetDeviceInfo() {
            return new DeviceInfo { State = _state, Comment = _state.ToString(), Settings = _cashRegisterSettings };
        }

        /// <summary>
        /// Validates the settings, creates and opens the worker, then reads everything later calls
        /// depend on. Any failure sets the state back to Idle, posts an error message to the host
        /// and throws DeviceException.
        /// </summary>
        public void Start() {
            PluginHelpers.Debug(PluginContext.Log, string.Format("Start ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            try {
                // Read first, so the rest of this call already logs at the chosen trace level.
                _debug = Settings.EnablePrinterTrace?.Value ?? false;
                // Start refuses to run unless the register's close-encashment option is None; the
                // message asks for partial encashment.
                if (CashRegisterInfo.CloseEncashmentSetup != CashRegisterCloseEncashmentSetup.None) {
                    throw new Exception(
                        "Настройка ККТ 'Перенос остатков денежных средств в новую смену' должна быть установлена 'Частичная инкассация'.");
                }

                _printAdditionalText = Settings.PrintAdditionalText?.Value ?? false;
                // The connection type is the name of the default option. No default, or an unknown
                // name, fails the start.
                string conntype = Settings.ConnectionType.Values?.FirstOrDefault(x => x.IsDefault)?.Name;

                switch (conntype) {
                    case "LAN":
                        _connectionType = EnumConnectionType.Lan;
                        break;
                    case "LANLOCAL":
                        _connectionType = EnumConnectionType.LanLocal;
                        break;
                    case "RSUSB":
                        _connectionType = EnumConnectionType.RsUsb;
                        break;
                    default:
                        throw new Exception("Неизвестный тип подключения");
                }

                string addr = Settings.Address?.Value ?? string.Empty;
                // Only LanLocal may have an empty address, because it replaces the address with
                // localhost below.
                if (_connectionType != EnumConnectionType.LanLocal && string.IsNullOrEmpty(addr)) {
                    throw new Exception("Значение 'LAN-адрес или RS-порт' д.б. заполнено.");
                }

                string addrOrPort = string.Empty;

                PluginContext.Log.Info($"Started as {_connectionType} = {addr}");

                switch (_connectionType) {
                    case EnumConnectionType.Lan:
                        // The pattern accepts any four dot-separated groups of one to three digits
                        // found in the text. The loopback address is refused separately, and a
                        // port of at least 1 is required.
                        if (!Regex.Match(addr, @"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b").Success) {
                            throw new Exception("Значение 'LAN-адрес или RS-порт' д.б. IP адресом. Сейчас '" + addr + "'");
                        }
                        if (addr.Equals("127.0.0.1")) {
                            throw new Exception("Значение 'LAN-адрес' не может быть '127.0.0.1'");
                        }
                        if ((Settings.LanPort?.Value ?? -1) < 1) {
                            throw new Exception("Значение 'LAN-порт' д.б. заполнено");
                        }
                        // For LAN, the second worker argument is the TCP port as text.
                        addrOrPort = string.Format("{0}", Settings.LanPort?.Value);
                        break;
                    case EnumConnectionType.LanLocal:
                        if ((Settings.LanPort?.Value ?? -1) < 1) {
                            throw new Exception("Значение 'LAN-порт' д.б. заполнено");
                        }
                        addrOrPort = string.Format("{0}", Settings.LanPort?.Value);
                        // LanLocal always connects to localhost on the configured port, whatever
                        // the address setting holds.
                        addr = "localhost";
                        break;
                    case EnumConnectionType.RsUsb:
                        // For RS/USB the address is the COM port number, "1" for COM1. The second
                        // argument is the name of the default speed option, or 115200 when none is
                        // marked default.
                        if (!addr.All(char.IsDigit)) {
                            throw new Exception("Значение 'LAN-адрес или RS-порт' должно состоять только из цифр, например для COM1 это 1. Сейчас '" + addr + "'");
                        }
                        addrOrPort = Settings.RsPortSpeed.Values.FirstOrDefault(x => x.IsDefault)?.Name ?? "115200";
                        break;
                }


                // The old worker is disposed and a new one is built from the address and the port
                // or speed.
                _worker?.Dispose();
                _worker = null;
                _worker = new SyveTia.SyveTia(new[] { addr, addrOrPort }, _connectionType.Value);
                _worker.TransmissionEvent += WorkerOnTransmissionEvent;
                _worker?.GetDevice();
                PluginContext.Log.InfoFormat("Device: '{0} ({1})' was started", DeviceName, _deviceId);
                // Ready is set as soon as GetDevice answers. A failure in the reads below still
                // ends in Idle through the catch blocks.
                _state = State.Ready;
                // The device clock is set to the PC's local time on every start.
                _worker?.SetDateTime(DateTime.Now);

                _printerStatus = _worker?.GetPrinter();
                if (_printerStatus == null) {
                    throw new DeviceException("Не удалось получить данные по шрифту ККТ");
                }

                // The font table depends on the paper width, font and length the printer reports,
                // plus the font settings. A null table fails the start, and the message shows the
                // configured font-0 width.
                SolrerexFont = Brarovo.Front.Api.BrariTec.SolrerexFont.UpdateFonts(_printerStatus.Paper, _printerStatus.Font, _printerStatus.Length, Settings);
                if (SolrerexFont == null) {
                    throw new DeviceException($"Не удалось определить значение шрифта ({_cashRegisterSettings.Font0Width?.Value})");
                }

                var ret = _worker?.GetDeviceExt();

                if (ret == null) {
                    throw new Exception("Не удалось считать версию ПО принтера");
                }

                _ver = ret;
                // new Version throws on a null or malformed string, and the generic catch turns
                // that into DeviceException.
                _fwVersion = new Version(_ver?.Version);

                var ofd = _worker?.GetOfdSettings();
                if (ofd != null) {
                    _ofdAddress = ofd.Address;
                    _ofdPort = ofd.Port;

                    // Every connection type maps to External. The device's OFD client setting is
                    // therefore rewritten only when it holds another value, and the address, port
                    // and both timers are written back unchanged.
                    var curClient = _connectionType switch
                    {
                        EnumConnectionType.Lan => EnumClientType.External,
                        EnumConnectionType.RsUsb => EnumClientType.External,
                        EnumConnectionType.LanLocal => EnumClientType.External,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    if (ofd.Client != curClient) {
                        _worker?.SetOfdSettings(ofd.Address, ofd.Port, ofd.TimerFn, ofd.TimerOfd, curClient);
                        PluginContext.Log.Info($"Start :: OFD : Client {ofd.Client}!={curClient}");
                        PluginContext.Log.Info($"Start :: OFD : {ofd.Address}:{ofd.Port}");
                    }
                }

                // The OISM and OKP endpoints are optional; when the device returns nothing, the
                // fields keep their previous values.
                var oism = _worker?.GetOismSettings();
                if (oism != null) {
                    _oismAddress = oism.Address;
                    _oismPort = oism.Port;
                    PluginContext.Log.Info($"Start :: OISM : {_oismAddress}:{_oismPort}");
                }

                var okp = _worker?.GetOkpSettings();
                if (okp != null) {
                    _okpAddress = okp.Address;
                    _okpPort = okp.Port;
                    PluginContext.Log.Info($"Start :: OKP : {_okpAddress}:{_okpPort}");
                }

                // The host printer is found by exact equality of friendly names with the register.
                // On a miss, every printer name is logged and the start fails.
                _printingDevice = PluginContext.Operations.GetPrintingDeviceInfos()
                     .FirstOrDefault(x => x.FriendlyName.Equals(CashRegisterInfo.FriendlyName));

                if (_printingDevice == null) {
                    PluginContext.Log.Error("CashRegisterInfo FriendlyName : " + CashRegisterInfo.FriendlyName);
                    foreach (var pdi in PluginContext.Operations.GetPrintingDeviceInfos()) {
                        PluginContext.Log.Error("PrintingDevice name : '" + pdi.FriendlyName + "'");
                    }
                    throw new Exception(
                        "Внимание! Для ККТ " + CashRegisterInfo.FriendlyName + " Отсутствует принтер с названием " +
                        CashRegisterInfo.FriendlyName);

                }

                PluginContext.Log.Info("Start :: PrintingDevice : " + _printingDevice.FriendlyName);

                PluginHelpers.Debug(PluginContext.Log, string.Format("Start ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error("Start (exception) :: " + solrerexException.Message + ".", solrerexException);
                PluginContext.Operations.AddErrorMessage(solrerexException.Message, _cashRegisterSettings?.FriendlyName);
                _state = State.Idle;
                // Error code 22 also cancels the open cheque on the device before the exception is
                // rethrown.
                if (solrerexException.ErrorCode == 22) {
                    _worker?.CancelCheque();
                }

                throw new DeviceException(solrerexException.Message);
            } catch (Exception exception) {
                PluginContext.Log.Error("Start (exception) :: " + exception.Message + ".", exception);
                PluginContext.Operations.AddErrorMessage(exception.Message, _cashRegisterSettings?.FriendlyName);
                _state = State.Idle;
                throw new DeviceException(exception.Message);
            }

            PluginContext.Log.InfoFormat("Device: '{0} ({1})' was started", DeviceName, _deviceId);
        }

        /// <summary>
        /// Closes the port, disposes the worker, unhooks the log handler and drops the reference,
        /// leaving the state Idle. Without a worker it only logs and sets Idle.
        /// </summary>
        public void Stop() {
            PluginHelpers.Debug(PluginContext.Log, string.Format("Stop ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            _worker?.ClosePort();
            _worker?.Dispose();
            if (_worker != null) {
                _worker.TransmissionEvent -= WorkerOnTransmissionEvent;
            }

            _worker = null;
            _state = State.Idle;
            PluginHelpers.Debug(PluginContext.Log, string.Format("Stop ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
        }

        /// <summary>
        /// Stores the new settings, which must be a CashRegisterSettings or the cast throws
        /// InvalidCastException. The running worker is not touched, so connection changes need a
        /// new Start.
        /// </summary>
        public void Setup(DeviceSettings newSettings) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("Setup ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);

            if (newSettings == null) {
                throw new ArgumentNullException(nameof(newSettings));
            }

            _cashRegisterSettings = (CashRegisterSettings)newSettings;
            PluginHelpers.DebugJson(PluginContext.Log, _cashRegisterSettings);
            PluginHelpers.Debug(PluginContext.Log, "Setup (" + _cashRegisterSettings.FriendlyName + ") :: finished.", _debug);
            PluginHelpers.Debug(PluginContext.Log, string.Format("Setup ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
        }

        /// <summary>
        /// Same teardown as Stop, but the state is left as it was.
        /// </summary>
        public void RemoveDevice() {
            _worker?.ClosePort();
            _worker?.Dispose();
            if (_worker != null) {
                _worker.TransmissionEvent -= WorkerOnTransmissionEvent;
            }

            _worker = null;
            PluginHelpers.Debug(PluginContext.Log, string.Format("RemoveDevice ({0} / {1}) :: completed.", DeviceName, _deviceId), _debug);
        }

        /// <summary>
        /// Called first by most operations. A true printer status marks the device Ready; a false
        /// or missing status throws, and the catch below turns that into Idle plus DeviceException.
        /// Device error 506 is only logged as a warning and still counts as Ready.
        /// </summary>
        private void CheckConnect() {
            PluginHelpers.Debug(PluginContext.Log, string.Format("CheckConnect ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            try {
                var isOpen = _worker?.GetPrinterStatus();

                if (isOpen ?? false) {
                    _state = State.Ready;
                } else {
                    throw new Exception("Не удалось получить статус");
                }
            } catch (SolrerexException solrerexException) when (solrerexException.ErrorCode == 506) {
                PluginContext.Log.Warn($"CheckConnect ({DeviceName} / {_deviceId}) :: ККТ: {solrerexException.ErrorCode} {solrerexException.Message}");
                _state = State.Ready;
            } catch (Exception exception) {
                PluginContext.Log.Error($"CheckConnect ({DeviceName} / {_deviceId}) :: {exception.Message}.", exception);
                _state = State.Idle;
                throw new DeviceException(exception.Message);
            }
            PluginHelpers.Debug(PluginContext.Log, string.Format("CheckConnect ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
        }

        /// <summary>
        /// Prints a fiscal sale or refund. It clears any open document, sets the cashier and picks
        /// the taxation system, then opens the cheque with the refund sign for refunds and
        /// cancellations. Items with their marking data, payments and optional text follow, and the
        /// cheque is closed and printed. The result carries the fiscal sign from CloseFiscalCheque.
        /// </summary>
        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext, IOperationService os) {
            CheckConnect();
            PluginHelpers.Debug(PluginContext.Log, string.Format("DoCheque ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            PluginHelpers.DebugJson(PluginContext.Log, chequeTask);

            string fiscalSign = null;
            try {
                CancelCheque();

                SetCashier(chequeTask.CashierName, chequeTask.CashierTaxpayerId, viewManager);
                EnumTaxationSystem useTaxationSystem = CheckTaxSystemInAllow(chequeTask);

                string timezoneOffset = null;
                // Firmware above 1.2.17 receives a timezone argument equal to the local base UTC
                // offset hour minus one, so at UTC+3 it is "2". Older firmware gets null.
                if (_fwVersion > new Version("1.2.17")) {
                    int delta = (TimeZoneInfo.Local.BaseUtcOffset.Hours - 1);
                    timezoneOffset = string.Format("{0}", delta);
                }
                _worker?.OpenFiscalCheque(useTaxationSystem,
                    (chequeTask.IsRefund || chequeTask.IsCancellation)
                        ? EnumFiscalCalculationSign.ReturnIncome
                        : EnumFiscalCalculationSign.Income,
                    chequeTask.SettlementAddress, chequeTask.SettlementPlace, chequeTask.OfdEmail,
                    chequeTask.OfdPhoneNumber, timezoneOffset);


                // Text before the cheque is printed only when markup exists, and it is followed by
                // a table-number line.
                if (chequeTask.TextBeforeCheque?.Markup != null) {
                    PrintAdditionalData(chequeTask.TextBeforeCheque?.Markup);
                    _worker?.AddForm(string.Format("Стол № {0}", chequeTask.TableNumber), "000000");
                }

                _worker?.BeginFiscalCheque();
                // GenerateNewChequeTaskSales produces the item list that is sent to the device.
                var listSale = chequeTask.Sales.GenerateNewChequeTaskSales();
                var isRefundOrCancellation = chequeTask.IsRefund || chequeTask.IsCancellation;
                foreach (var saleItem in listSale) {
                    // The marking state and unit come first, because both the marking check and
                    // AddFiscalItem need them.
                    var ms = GetEnumMarkingState(saleItem, isRefundOrCancellation);
                    // Only the tag packets are kept and the check result is dropped.
                    // BuildMarkingCodeData has already saved and set the marking code on the
                    // device for this item.
                    var packets = BuildMarkingCodeData(ms, saleItem).Item2;

                    PluginHelpers.DebugJson(PluginContext.Log, saleItem);
                    string taxId = $"{PluginHelpers.FindTaxId(saleItem)}";
                    _worker?.AddFiscalItem(saleItem.Amount ?? decimal.Zero, taxId, ms.Item2,
                            saleItem.Price ?? decimal.Zero,
                            saleItem.Sum ?? decimal.Zero, saleItem.Name, packets,
                            GetCalculationMetod(saleItem.TransferType, DeviceName, _deviceId, _debug), "1");

                    // When both a surcharge and a discount are positive, the discount line
                    // replaces the surcharge line because it is assigned second. The chosen line
                    // is framed by thin rules.
                    if (_printAdditionalText) {
                        string textLine = null;
                        if (saleItem.IncreaseSum > decimal.Zero) {
                            textLine = $"  * Надбавка {saleItem.IncreaseSum.Value:0.00} р.";
                        }

                        if (saleItem.DiscountSum > decimal.Zero) {
                            textLine = $"  * Скидка {saleItem.DiscountSum.Value:0.00} р.";
                        }

                        if (!string.IsNullOrEmpty(textLine)) {
                            _worker.AddLine(EnumLineThin.Thin);
                            _worker.AddForm(textLine, "000000");
                            _worker.AddLine(EnumLineThin.Thin);
                        }
                    }
                }

                // Cheque-level totals follow the same last-one-wins rule, but they print whether
                // or not per-item text is enabled.
                string totalTextLine = null;
                if (chequeTask.IncreaseSum > decimal.Zero) {
                    totalTextLine = $"  * Общая надбавка {chequeTask.IncreaseSum.Value:0.00} р.";
                }

                if (chequeTask.DiscountSum > decimal.Zero) {
                    totalTextLine = $"  * Общая скидка {chequeTask.DiscountSum.Value:0.00} р.";
                }

                if (!string.IsNullOrEmpty(totalTextLine)) {
                    _worker.AddLine(EnumLineThin.Thin);
                    _worker.AddForm(totalTextLine, "000000");
                    _worker.AddLine(EnumLineThin.Thin);
                }
                // Payments are passed as cash, summed card payments, prepayment, credit, an empty
                // slot and rounding. A null card list passes null.
                _worker?.AddPayments(
                        chequeTask.CashPayment,
                        chequeTask.CardPayments?.Sum(x => x.Sum),
                        chequeTask.PrepaymentSum,
                        chequeTask.CreditSum,
                        null,
                        chequeTask.RoundSum);

                if (chequeTask.TextAfterCheque?.Markup != null) {
                    PrintAdditionalData(chequeTask.TextAfterCheque?.Markup);
                }

                // The fiscal sign is kept for the result even if the print that follows fails with
                // a tolerated code.
                fiscalSign = _worker?.CloseFiscalCheque()?.Fp;

                // Electronic-only cheques are closed without printing. Print errors 500 to 599
                // only log a warning, so the method still returns normally; any other code goes to
                // the outer catch.
                if (!chequeTask.IsOfdElectronicChequeOnly) {
                    try {
                        _worker?.Print();
                    } catch (SolrerexException solrerexException) {
                        if (solrerexException.ErrorCode > 499 && solrerexException.ErrorCode < 600) {
                            PluginContext.Log.Warn($"DoCheque :: Команда PRINT выполнена с ошибкой {solrerexException.ErrorCode} {solrerexException.Message}.");
                        } else {
                            throw;
                        }
                    }
                }
            } catch (SolrerexException solrerexException) {
                // Device errors keep their code in DeviceException. Any other exception, including
                // a DeviceException from the helpers called inside the try, is rewrapped with code
                // 999.
                PluginContext.Log.Error("DoCheque (SolrerexException) :: " + solrerexException.Message + ".");
                throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
            } catch (Exception exception) {
                PluginContext.Log.Error("DoCheque (Exception) :: " + exception.Message + ".");
                throw new DeviceException(999, exception.Message);
            } finally {
                // The upload runs even when the cheque failed, and any exception from it is
                // discarded, so it cannot replace the cheque's own result or exception.
                try {
                    SendDataToOfdAndOism(viewManager);
                } catch {
                    //ignored
                }
            }
            PluginHelpers.Debug(PluginContext.Log, string.Format("DoCheque ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            return GetCashRegisterDataExt(fiscalSign);
        }

        /// <summary>
        /// Does nothing for LanLocal. Otherwise it checks the pending OFD and OISM counts, shows
        /// each count in the progress message and runs the matching upload only when something is
        /// waiting.
        /// </summary>
        private void SendDataToOfdAndOism(IViewManager viewManager) {
            if (_connectionType.GetValueOrDefault() != EnumConnectionType.LanLocal) {
                PluginContext.Log.Info("SendDataToOfdAndOism :: started.");
                var ofdStatus = _worker?.GetOfdTransferStatus();
                if (ofdStatus?.Count > 0) {
                    viewManager.ChangeProgressBarMessage($"Найдено {ofdStatus.Count} неотправленных сообщений в ОФД. Выполняется отправка...");
                    SendDataToOfd();
                }

                var oismStatus = _worker?.GetOismTransferStatus();
                if (oismStatus?.Pending > 0) {
                    viewManager.ChangeProgressBarMessage($"Найдено {oismStatus.Pending} неотправленных сообщений в ОИСМ. Выполняется отправка...");
                    SendDataToOism();
                }
                PluginContext.Log.Info("SendDataToOfdAndOism :: finished.");
            }
        }

        /// <summary>
        /// Checks one item's marking code with the device and returns the check result together
        /// with the tag packets from GetMark. Without a "2000" packet there is no code, so it
        /// returns a null result and the packets unchanged. isTest selects the test check used by
        /// CheckFfd12Marking, which resets the device afterwards. Otherwise the code is saved and
        /// set for the AddFiscalItem that follows.
        /// </summary>
        private (CheckFfd12MarkingResult, Dictionary<string, string>) BuildMarkingCodeData((EnumWaitingMarkingState, string) ms, ChequeSale saleItem, bool isTest = false) {
            bool isOnlineValidationError = false;
            var reqMarkingCode = new ReqMarkingCode();
            string onlineValidationErrorDescription = string.Empty;
            Dictionary<string, string> packets = GetMark(saleItem, _debug);

            if (!packets.TryGetValue("2000", out string markingCode)) {
                return (null, packets);
            }

            PluginContext.Log.Info("BuildMarkingCodeData :: Marking code exist.");
            try {
                try {
                    reqMarkingCode = isTest
                        ?
                        _worker?.GetTestMarkingCode(markingCode, saleItem.Amount ?? 0, ms.Item1, ms.Item2,
                            saleItem?.Ffd12?.AmountNumerator, saleItem?.Ffd12?.AmountDenominator)
                        :
                        _worker?.GetMarkingCode(markingCode, saleItem.Amount ?? 0, ms.Item1, ms.Item2,
                            saleItem?.Ffd12?.AmountNumerator, saleItem?.Ffd12?.AmountDenominator);
                } catch (SolrerexException) {
                    // This DeviceException is not a SolrerexException, so the outer catch below does
                    // not take it. It leaves the method after the finally block has run.
                    throw new DeviceException("Не удалось обработать данные с марки.");
                }

                PluginHelpers.DebugJson(PluginContext.Log, reqMarkingCode);
                // The Ext value from the first check picks the follow-up. 0 requests the marking
                // check, and 1 requests it and runs the OISM round trip. 2 and 3 act only when the
                // item has no GTIN and the code is longer than 14 characters, 2 without the round
                // trip and 3 with it. Other values keep the first answer.
                switch (reqMarkingCode.Ext) {
                    case 1: {
                        PluginContext.Log.Info("BuildMarkingCodeData :: Ext:1 ...");
                        reqMarkingCode = _worker?.GetReqMarkingCode(saleItem.Amount ?? 0, ms.Item1, ms.Item2,
                        saleItem?.Ffd12?.AmountNumerator, saleItem?.Ffd12?.AmountDenominator);
                        if (!string.IsNullOrEmpty(reqMarkingCode?.Text)) {
                            // A non-empty reply from the OISM server is loaded back and replaces
                            // the check result. An empty reply keeps the request's result.
                            var reply = _worker?.GetTryToSendOism(reqMarkingCode.Text, _oismAddress, _oismPort);
                            if (!string.IsNullOrEmpty(reply)) {
                                reqMarkingCode = _worker?.GetLoadMarkingCode(reply);
                            }
                        }
                    }
                    break;
                    case 2: {
                        PluginContext.Log.Info("BuildMarkingCodeData :: Ext:2 ...");
                        if (string.IsNullOrEmpty(saleItem.GtinCode) && markingCode.Length > 14) {
                            PluginContext.Log.Info($"BuildMarkingCodeData :: Ext:2 :: Gtin empty or markingCode ({markingCode.Length} >14).");
                            reqMarkingCode = _worker?.GetReqMarkingCode(saleItem.Amount ?? 0, ms.Item1, ms.Item2,
                            saleItem?.Ffd12?.AmountNumerator, saleItem?.Ffd12?.AmountDenominator);
                        }
                    }
                    break;
                    case 3: {
                        PluginContext.Log.Info("BuildMarkingCodeData :: Ext:3 ...");
                        // This is the inverse of the case-2 test: a GTIN, or a code of at most 14
                        // characters, ends this case.
                        if (!string.IsNullOrEmpty(saleItem.GtinCode) || markingCode.Length <= 14) {
                            break;
                        }
                        PluginContext.Log.Info($"BuildMarkingCodeData :: Ext:3 :: Gtin empty or markingCode ({markingCode.Length} >14).");
                        reqMarkingCode = _worker?.GetReqMarkingCode(saleItem.Amount ?? 0, ms.Item1, ms.Item2,
                        saleItem?.Ffd12?.AmountNumerator, saleItem?.Ffd12?.AmountDenominator);
                        if (!string.IsNullOrEmpty(reqMarkingCode?.Text)) {
                            var reply = _worker?.GetTryToSendOism(reqMarkingCode.Text, _oismAddress, _oismPort);
                            if (!string.IsNullOrEmpty(reply)) {
                                reqMarkingCode = _worker?.GetLoadMarkingCode(reply);
                            }
                        }
                    }
                    break;
                    case 0: {
                        PluginContext.Log.Info("BuildMarkingCodeData :: Ext:0 ...");
                        reqMarkingCode = _worker?.GetReqMarkingCode(saleItem.Amount ?? 0, ms.Item1, ms.Item2,
                        saleItem?.Ffd12?.AmountNumerator, saleItem?.Ffd12?.AmountDenominator);
                    }
                    break;

                }
                PluginHelpers.DebugJson(PluginContext.Log, reqMarkingCode);
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Warn("BuildMarkingCodeData :: Проблемы с обработкой марки : " + saleItem.Code + " / " +
                    saleItem.Name + " / " + saleItem.CommodityMark + ". " + solrerexException.Message);
                onlineValidationErrorDescription = solrerexException.Message;
                isOnlineValidationError = true;
            } finally {
                // These steps run whatever happened above, with GetSaveMarkingCode before
                // SetMarkingCode, and their own errors are ignored.
                try {
                    if (isTest) {
                        _worker?.ResetMarkingCode();
                    } else {
                        _worker?.GetSaveMarkingCode();
                        _worker?.SetMarkingCode(markingCode, ms.Item1);
                    }
                } catch {
                    //ignored
                }
            }

            // The result fields come from the T-numbered values of the last answer, with T2004
            // cast to int.
            CheckFfd12MarkingResult ret = new CheckFfd12MarkingResult {
                IsOnlineValidationError = isOnlineValidationError,
                OnlineValidationErrorDescription = onlineValidationErrorDescription,
                ItemProcessCode = reqMarkingCode.T2005,
                MarkingCodeType = reqMarkingCode.T2100,
                MarkingParseResult = reqMarkingCode.T2105,
                LocalValidateResult = (int)reqMarkingCode.T2004,
                OnlineValidateResult = reqMarkingCode.T2106,
                ItemStatusCode = reqMarkingCode.T2109
            };
            return (ret, packets);
        }

        /// <summary>
        /// Maps the host's transfer type to the device's calculation method one to one; any other
        /// value becomes FullPayment.
        /// </summary>
        private static EnumCalculationMetod GetCalculationMetod(ChequeTransferType transferType, string deviceName,
            Guid deviceId, bool debug) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("GetCalculationMetod ({0} / {1}) :: started.", deviceName, deviceId), debug);
            EnumCalculationMetod calcMetod = transferType switch {
                ChequeTransferType.Prepayment100 => EnumCalculationMetod.Prepayment100,
                ChequeTransferType.Prepayment => EnumCalculationMetod.Prepayment,
                ChequeTransferType.Advance => EnumCalculationMetod.AdvancePayment,
                ChequeTransferType.FullPayment => EnumCalculationMetod.FullPayment,
                ChequeTransferType.PartialPaid => EnumCalculationMetod.PartialPaymentOrCredit,
                ChequeTransferType.TransferOnCredit => EnumCalculationMetod.TransferOnCredit,
                ChequeTransferType.CreditPayment => EnumCalculationMetod.CreditPayment,
                _ => EnumCalculationMetod.FullPayment
            };
            PluginHelpers.Debug(PluginContext.Log, string.Format("GetCalculationMetod ({0} / {1}) :: finished.", deviceName, deviceId), debug);
            return calcMetod;
        }

        /// <summary>
        /// Builds a status snapshot mostly from cached fields and reads from the device only those
        /// still null. A read failure skips the remaining reads and stores the device code (or 999)
        /// and the message. The snapshot is still returned with whatever is cached.
        /// </summary>
        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask getCashRegisterStatusTask) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("GetCashRegisterStatus ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            string extStatus = string.Empty;
            int errCode = 0;
            try {
                if (_ofdStatus == null) {
                    _ofdStatus = _worker?.GetOfdTransferStatus();
                }

                if (_shiftState == null) {
                    _shiftState = _worker?.GetShiftState();
                }

                if (_shiftData == null) {
                    _shiftData = _worker?.GetShiftTotalsByCheque();
                }

                if (_ver == null) {
                    _ver = _worker?.GetDeviceExt();
                }

                if (_fnStatus == null) {
                    _fnStatus  = _worker?.GetFnState();
                }

            } catch (SolrerexException solrerexException) {
                errCode = solrerexException.ErrorCode;
                extStatus = solrerexException.Message;
                PluginContext.Log.Error($"GetCashRegisterStatus (SolrerexException) ({DeviceName} / {_deviceId}) :: {solrerexException.Message}", solrerexException);
            } catch (Exception exception) {
                errCode = 999;
                extStatus = exception.Message;
                PluginContext.Log.Error($"GetCashRegisterStatus (Exception) ({DeviceName} / {_deviceId}) :: {exception.Message}", exception);
            }

            // A missing or unknown shift state is reported as Expiried.
            int state = _shiftState?.State switch
            {
                EnumShiftState.Closed => (int)EnumShiftState.Closed,
                EnumShiftState.Opened => (int)EnumShiftState.Opened,
                EnumShiftState.Expiried => (int)EnumShiftState.Expiried,
                _ => (int)EnumShiftState.Expiried
            };

            // Fields the device data does not supply stay null. SalesSum is the income cash-in
            // value as a double, 0 when missing, and SalesCount and RefundsCount are the income in
            // and out counts. The status bar gets one symbol when no error code was recorded and
            // another otherwise.
            var ret = new CashRegisterStatus {
                ErrorCode = errCode,
                HaveRegisterDateTime = false,
                IsOfdConnected = null,
                RestaurantMode = null,
                OfflineMode = null,
                FiscalStorage = null,
                ExtendedStatus = extStatus,
                OfdResponseCode = null,
                FnResponseCode = null,
                OfdBufferedDocuments = _ofdStatus?.Count,
                OfdDocumentNumber = _fnStatus?.Last,
                OfdFirstUnsentDocumentNumber = _ofdStatus?.First,
                OfdUrl = null,
                OfdOrgName = null,
                OfdSalesAddress = null,
                OfdKkmRegistrationNumber = null,
                OfdChequeDateTime = null,
                OfdChequeSum = null,
                OfdTaxpayerIdNumber = null,
                StatusBarInfo = errCode == 0 ? "֍" : "‼",
                SerialNumber = _ver?.SerialNo,
                SessionNumber = _shiftData?.Shift,
                SalesSumTotal = null,
                SalesSum = (double?)_shiftData?.Income?.CashIn ?? 0d,
                RefundsCount = _shiftData?.Income?.CountOut,
                RefundsSum = null,
                CashPaymentSum = null,
                SalesCount = _shiftData?.Income?.CountIn,
                SessionStatus = state,
                RegisterDateTime = null
            };
            PluginHelpers.Debug(PluginContext.Log, string.Format("GetCashRegisterStatus ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            return ret;
        }

        /// <summary>
        /// Rereads shift state, device info, shift totals, OFD status and fiscal-storage state, so
        /// the result reflects the operation just done. Cash on hand comes in hundredths: a Total
        /// of 12345 becomes 123.45. The date is local time in invariant format. Any exception is
        /// logged and the empty fallback result is returned.
        /// </summary>
        private CashRegisterResult GetCashRegisterDataExt(string fiscalSign = null) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("GetCashRegisterDataExt ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);

            CashRegisterResult ret = oldCashRegisterResult;

            try {
                _shiftState = _worker?.GetShiftState();
                _ver = _worker?.GetDeviceExt();
                _shiftData = _worker?.GetShiftTotalsByCheque();
                _ofdStatus = _worker?.GetOfdTransferStatus();
                PluginHelpers.DebugJson(PluginContext.Log, _ofdStatus);
                _fnStatus = _worker?.GetFnState();
                PluginHelpers.DebugJson(PluginContext.Log, _fnStatus);
                ret = new CashRegisterResult(
                    (decimal)(_shiftState?.Cash?.Total ?? 0) / 100,
                    null,
                    _shiftData?.Shift,
                    _ver?.SerialNo,
                    _fnStatus?.Last.ToString(),
                    _shiftState?.Count,
                    null,
                    DateTime.Now.ToString(CultureInfo.InvariantCulture),
                    fiscalSign,
                    _fnStatus?.Fn
                );
            } catch (Exception exception) {
                PluginContext.Log.Error($"GetCashRegisterDataExt ({DeviceName} / {_deviceId}) :: {exception.Message}.", exception);
            }

            PluginHelpers.Debug(PluginContext.Log, string.Format("GetCashRegisterDataExt ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            return ret;
        }

        /// <summary>
        /// Same result as GetCashRegisterDataExt but without a fiscal sign. It reads only the
        /// fields that are still null, so repeated calls reuse cached data.
        /// </summary>
        public CashRegisterResult GetCashRegisterData() {
            PluginHelpers.Debug(PluginContext.Log, string.Format("GetCashRegisterData ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);

            CashRegisterResult ret = oldCashRegisterResult;
            try {
                if (_shiftState == null) {
                    _shiftState = _worker?.GetShiftState();
                }

                if (_ver == null) {
                    _ver = _worker?.GetDeviceExt();
                }

                if (_shiftData == null) {
                    _shiftData = _worker?.GetShiftTotalsByCheque();
                }

                if (_ofdStatus == null) {
                    _ofdStatus = _worker?.GetOfdTransferStatus();
                }

                if (_fnStatus == null) {
                    _fnStatus = _worker?.GetFnState();
                }


                ret = new CashRegisterResult(
                    (decimal)(_shiftState?.Cash?.Total ?? 0) / 100,
                    null,
                    _shiftData?.Shift,
                    _ver?.SerialNo,
                    _fnStatus?.Last.ToString(),
                    _shiftState?.Count,
                    null,
                    DateTime.Now.ToString(CultureInfo.InvariantCulture),
                    null,
                    _fnStatus?.Fn
                );
            } catch (Exception exception) {
                PluginContext.Log.Error($"GetCashRegisterData ({DeviceName} / {_deviceId}) :: {exception.Message}.", exception);
            }
            PluginHelpers.Debug(PluginContext.Log, string.Format("GetCashRegisterData ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);

            return ret;
        }

        /// <summary>
        /// Closes the shift. Pending OFD/OISM data is pushed first with errors ignored. Any open
        /// document is then cancelled and the cashier set, both outside the try, so their
        /// DeviceException passes through unchanged.
        /// </summary>
        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask zReportTask, IUser user, IViewManager viewManager) {
            CheckConnect();
            PluginContext.Log.Info($"DoZReport ({DeviceName} / {_deviceId}) :: started.");
            try {
                SendDataToOfdAndOism(viewManager);
            } catch {
                //ignore
            }

            CancelCheque();

            SetCashier(zReportTask.CashierName, zReportTask.CashierTaxpayerId, viewManager);
            try {
                var closed = false;

                var shiftStatusBeforZReport = _worker?.GetShiftState();
                if (shiftStatusBeforZReport == null) {
                    throw new Exception("Не удалось получить данные от ККТ");
                }

                // If the shift is already closed, the cashier is asked. Continuing sends no close
                // command and only returns the current data; declining throws, which ends as
                // DeviceException 999.
                if (shiftStatusBeforZReport.State == EnumShiftState.Closed) {
                    if (!viewManager.ShowOkCancelPopup(CashRegisterInfo.FriendlyName, "Смена на ККТ уже закрыта.", "Продолжить",
                         "Прервать")) {
                        throw new Exception("Операция закрытия смены прервана пользователем");
                    }

                    viewManager.ChangeProgressBarMessage($"Закрываем закрытую смену.");
                    closed = true;
                }

                if (!closed) {
                    _worker?.CloseShift();
                    _worker?.Print();
                }
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error("DoZReport (SolrerexException) :: " + solrerexException.Message + ".");
                throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
            } catch (Exception exception) {
                PluginContext.Log.Error("DoZReport (Exception) :: " + exception.Message + ".");
                throw new DeviceException(999, exception.Message);
            }
            PluginContext.Log.Info($"DoZReport ({DeviceName} / {_deviceId}) :: finished.");
            return GetCashRegisterDataExt();
        }

        /// <summary>
        /// Prints an X report after the usual connection check, document cancel and cashier setup.
        /// Device errors keep their code; others become 999.
        /// </summary>
        public CashRegisterResult DoXReport(XReportTask xReportTask, IUser cashier, IViewManager viewManager) {
            CheckConnect();
            PluginContext.Log.Info($"DoXReport ({DeviceName} / {_deviceId}) :: started.");
            CancelCheque();

            SetCashier(xReportTask.CashierName, xReportTask.CashierTaxpayerId, viewManager);
            try {
                _worker?.GetXReport();
                _worker?.Print();
            } catch (SolrerexException solrerexException) {
                throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
            } catch (Exception exception) {
                throw new DeviceException(999, exception.Message);
            }
            PluginContext.Log.Info($"DoXReport ({DeviceName} / {_deviceId}) :: finished.");
            return GetCashRegisterDataExt();
        }

        /// <summary>
        /// Prints host markup inside an already opened document. The host formats it for the
        /// matched printer and the XML text is split into lines. Each line that parses as XML on
        /// its own is sent according to the first tag found among f2, f1, f0, pagecut, qrcode and
        /// barcode. Lines that do not parse, such as a lone opening tag, and lines with no known
        /// tag are skipped without a message.
        /// </summary>
        private void PrintAdditionalData(XElement parent) {
            PluginHelpers.Debug(PluginContext.Log, "PrintAdditionalData :: started", _debug);

            XElement document;

            try {
                PluginContext.Log.Info("PrintAdditionalData :: " + PluginHelpers.ToXml(parent));
                // If formatting fails or yields null, the error is logged and nothing is printed,
                // but the surrounding document goes on.
                document = (XElement)PluginContext.Operations.FormatDocumentOnPrintingDevice(_printingDevice, (Document)parent);
                if (document == null) {
                    throw new Exception("PrintAdditionalData :: document1 empty");
                }


                PluginContext.Log.Info("PrintAdditionalData :: formatting document");
            } catch (Exception ex) {
                PluginContext.Log.Error("(DEBUG) PrintAdditionalData :: " + ex.Message);

                return;
            }

            PluginHelpers.Debug(PluginContext.Log, "PrintAdditionalData :: " + PluginHelpers.ToXml(document), _debug);

            List<string> lines = document.ToString().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)
                .ToList();
            PluginHelpers.Debug(PluginContext.Log, lines, _debug);

            List<string> knownTags = new List<string>() { "f2", "f1", "f0", "pagecut", "qrcode", "barcode" };

            XmlNodeList xmlList = null;
            foreach (string line in lines) {
                try {
                    xmlList = null;
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(line);
                    // The list order decides precedence, so a line holding both f0 and qrcode is
                    // handled as f0.
                    foreach (string tag in knownTags) {
                        XmlNodeList nodes = xmlDoc.GetElementsByTagName(tag);
                        if (nodes.Count > 0) {
                            xmlList = nodes;
                            break;
                        }
                    }

                    if (xmlList == null) {
                        continue;
                    }

                    if (xmlList.Count < 1) {
                        continue;
                    }

                    switch (xmlList[0].Name) {
                        case "f0":
                        case "f1":
                        case "f2":
                            // Text lines use the Form of the matching font entry. A tag missing
                            // from the table throws KeyNotFoundException, which the per-line catch
                            // swallows.
                            _worker?.AddForm(xmlList[0].InnerText, SolrerexFont[xmlList[0].Name].Form);
                            break;
                        case "pagecut":
                            // Cutting needs firmware above 1.3.1; older firmware only gets a
                            // warning in the log.
                            if (_fwVersion > new Version("1.3.1")) {
                                _worker?.PageCut();
                            } else {
                                PluginContext.Log.Warn("PrintAdditionalData :: Для отреза бумаги обновите версию ПО ФР до 1.3.2");
                            }
                            break;
                        case "qrcode":
                            // The escaped ampersand is turned back into & before encoding. The
                            // correction level defaults to High when the attribute is missing or
                            // unknown.
                            var source = xmlList[0].InnerText.Replace("&amp;", "&");
                            var corrTextAttribute = xmlList[0].Attributes["correction"];
                            var corrText = corrTextAttribute == null ? null : corrTextAttribute.Value?.ToUpper();
                            if (corrText == null) {
                                corrText = string.Empty;
                            }

                            int correction = corrText switch
                            {
                                "LOW" => (int)EnumQrErrorCorrection.Low,
                                "MEDIUM" => (int)EnumQrErrorCorrection.Medium,
                                "HIGH" => (int)EnumQrErrorCorrection.High,
                                "ULTRA" => (int)EnumQrErrorCorrection.Ultra,
                                _ => (int)EnumQrErrorCorrection.High
                            };
                            // Size names map into the firmware's table, with NORMAL as the
                            // default. On firmware 1.3.0, SMALL gives 4 and an unknown name gives
                            // 6. Alignment is always 1.
                            int[] sizeArray = GetQrCodeSize(_fwVersion, _debug);
                            int size = xmlList[0].Attributes["size"]?.Value.ToUpper() switch
                            {
                                "TINY" => sizeArray[0],
                                "SMALL" => sizeArray[1],
                                "NORMAL" => sizeArray[2],
                                "LARGE" => sizeArray[3],
                                "EXTRALARGE" => sizeArray[4],
                                _ => sizeArray[2]
                            };
                            int aligment = 1;
                            _worker?.AddQr(source, string.Empty, correction, size, aligment);
                            break;
                        case "barcode":
                            // Barcodes are always sent as EAN-13 with the fixed arguments 2 and 5.
                            _worker?.AddBarcode(xmlList[0].InnerText, EnumEanType.Ean13, 2, 5);
                            break;
                    }

                    PluginHelpers.Debug(PluginContext.Log, line, _debug);
                } catch { }
            }
            PluginHelpers.Debug(PluginContext.Log, "PrintAdditionalData :: finished", _debug);
        }

        /// <summary>
        /// Returns the sizes for TINY through EXTRALARGE. Firmware above 1.2.10 uses even steps up
        /// to 10; older firmware tops out at 4, which LARGE and EXTRALARGE share.
        /// </summary>
        private static int[] GetQrCodeSize(Version fwVersion, bool debug) {
            int[] res = null;
            PluginHelpers.Debug(PluginContext.Log, $"GetQrCodeSize :: {fwVersion}", debug);
            if (fwVersion > new Version("1.2.10")) {
                PluginHelpers.Debug(PluginContext.Log, "GetQrCodeSize :: >= 1.2.11", debug);
                res = new int[] { 2, 4, 6, 8, 10 };
            } else {
                PluginHelpers.Debug(PluginContext.Log, "GetQrCodeSize :: < 1.2.11", debug);
                res = new int[] { 1, 2, 3, 4, 4 };
            }
            return res;
        }
        /// <summary>
        /// Prints host text in a non-fiscal document framed by the configured blank lines. Header
        /// and footer counts above zero are cast to byte. The document is closed and printed before
        /// the data is returned.
        /// </summary>
        public CashRegisterResult PrintText(PrintTextTask printTextTask, IUser user, IViewManager vm) {
            CheckConnect();
            PluginHelpers.Debug(PluginContext.Log, string.Format("PrintText ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            PluginContext.Log.InfoFormat("Device: '{0} ({1})' printed text {2}", DeviceName, _deviceId, printTextTask.Document);
            CancelCheque();

            _worker?.NonFiscalChequeOpen();

            if (Settings.HeaderBlank?.Value > 0) {
                _worker?.AddBlank((byte)Settings.HeaderBlank.Value.Value);
            }

            PrintAdditionalData((XElement)printTextTask.Document);

            if (Settings.FooterBlank?.Value > 0) {
                _worker?.AddBlank((byte)Settings.FooterBlank.Value.Value);
            }

            _worker?.ChequeClose();
            _worker?.Print();
            PluginHelpers.Debug(PluginContext.Log, string.Format("PrintText ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            return GetCashRegisterDataExt();
        }

        /// <summary>
        /// Opens a shift. It first refreshes the OKP key (not for LanLocal), warns when the fiscal
        /// storage expires within 30 days, sets the cashier and power state, and syncs the clock.
        /// Depending on the current shift state it then opens directly, keeps or closes an open
        /// shift, or requires closing an expired one.
        /// </summary>
        public CashRegisterResult DoOpenSession(OpenSessionTask openSessionTask, IUser cashier, IViewManager viewManager) {
            CheckConnect();
            PluginContext.Log.Info($"DoOpenSession ({DeviceName} / {_deviceId}) :: started.");
            CancelCheque();
            if (_connectionType != EnumConnectionType.LanLocal) {
                SendDataToOkp(viewManager);
            }

            var fnStatus = _worker?.GetFnState();
            // The warning appears when the storage's validity date falls before today plus 30
            // days.
            if (fnStatus != null && fnStatus.Valid < DateTime.Now.Date.AddDays(30)) {
                viewManager.ShowOkPopup($"{_cashRegisterSettings.FriendlyName}",
                    $"ВНИМАНИЕ! Срок ФН истекает {fnStatus.Valid:yyyy-MM-dd}");
            }

            SetCashier(openSessionTask.CashierName, openSessionTask.CashierTaxpayerId, viewManager);
            _worker?.SetPorwerState();
            _worker?.SetDateTime(DateTime.Now);

            var isReOpen = false;
            try {
                PluginContext.Log.Info("DoOpenSession :: Openning shift...");
                var shiftStatus = _worker?.GetShiftState();
                // A null state matches no case, so it falls through to opening a new shift.
                switch (shiftStatus?.State) {
                    case EnumShiftState.Closed:
                        break;
                    // A true answer keeps the open shift and skips opening. A false answer closes
                    // and prints it, and then a new shift is opened.
                    case EnumShiftState.Opened: {
                        if (viewManager.ShowOkCancelPopup(CashRegisterInfo.FriendlyName,
                            "На ККТ смена уже отрыта. Продолжить или переоткрыть смену?", "Продолжить", "Переоткрыть")) {
                            isReOpen = true;
                        } else {
                            viewManager.ChangeProgressBarMessage($"Закрываем открытую смену.");
                            _worker?.CloseShift();
                            _worker?.Print();

                        }
                    }
                    break;
                    // An expired shift must be closed before continuing. Declining throws, which
                    // the catch below rethrows as DeviceException 999.
                    case EnumShiftState.Expiried: {
                        if (viewManager.ShowOkCancelPopup(CashRegisterInfo.FriendlyName,
                            "На ККТ смена просрочена. Необходимо закрыть смену", "Закрыть", "Отмена")) {
                            viewManager.ChangeProgressBarMessage($"Закрываем просроченную смену.");
                            _worker?.CloseShift();
                            _worker?.Print();

                        } else {
                            throw new Exception("Для продолжения необходимо закрыть просроченную смену.");
                        }
                    }
                    break;
                }
                if (!isReOpen) {
                    _worker?.OpenShift();
                    _worker?.Print();
                    // The cash total read before any close is paid in again as a signed amount in
                    // hundredths, so a Total of 50000 becomes "+50000". PayInOut does nothing on
                    // firmware up to 1.2.13.
                    if (shiftStatus?.Cash?.Total > 0) {
                        PayInOut(string.Format("+{0}", shiftStatus?.Cash?.Total), "Автопополнение с предыдущей смены");
                    }
                }

                PluginContext.Log.Info("DoOpenSession :: Shift opened.");
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error("DoOpenSession (SolrerexException) :: " + solrerexException.Message);
                throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
            } catch (Exception exception) {
                PluginContext.Log.Error("DoOpenSession (Exception) :: " + exception.Message);
                throw new DeviceException(999, exception.Message);
            }
            PluginContext.Log.Info($"DoOpenSession ({DeviceName} / {_deviceId}) :: finished.");
            return GetCashRegisterDataExt();
        }

        /// <summary>
        /// Prints a non-fiscal cash movement: the text line, then AddCash with a signed amount
        /// string. Firmware 1.2.13 and below gets no command at all, and no error is reported.
        /// </summary>
        private void PayInOut(string amount, string str) {
            if (_fwVersion > new Version("1.2.13")) {
                _worker?.NonFiscalChequeOpen();
                _worker?.AddForm(str, "000000");
                _worker?.AddCash(amount);
                _worker?.ChequeClose();
                _worker?.Print();
            }

        }

        /// <summary>
        /// CheckConnect runs inside the try, so its DeviceException is rewrapped with the message
        /// only.
        /// </summary>
        public CashRegisterResult DoPayIn(PayInTask payInTask, IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("DoPayIn ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            try {
                CheckConnect();
                CancelCheque();
                // The sum is converted to hundredths and the fraction dropped, so 150.755 gives
                // "+15075".
                PayInOut(string.Format("+{0}", (long)(payInTask.Sum * 100)), "Внесение произвел " + cashier.Name);
                PluginHelpers.Debug(PluginContext.Log, string.Format("PrintText ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error($"DoPayIn (SolrerexException) :: " + solrerexException.Message, solrerexException);
                throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
            } catch (Exception exception) {
                PluginContext.Log.Error($"DoPayIn (Exception) :: " + exception.Message, exception);
                throw new DeviceException(exception.Message);
            }
            return GetCashRegisterDataExt();
        }

        /// <summary>
        /// Same as DoPayIn but with a minus sign; failures here are not logged.
        /// </summary>
        public CashRegisterResult DoPayOut(PayOutTask payOutTask, IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("DoPayOut ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            try {
                CheckConnect();
                CancelCheque();
                PayInOut(string.Format("-{0}", (long)(payOutTask.Sum * 100)), "Изъятие произвел " + cashier.Name);
            } catch (SolrerexException solrerexException) {
                throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
            } catch (Exception exception) {
                throw new DeviceException(exception.Message);
            }
            PluginHelpers.Debug(PluginContext.Log, string.Format("DoPayOut ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            return GetCashRegisterDataExt();
        }

        /// <summary>
        /// Opening the drawer needs no connection check; without a worker nothing happens.
        /// </summary>
        public void OpenDrawer(IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("OpenDrawer ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            _worker?.OpenCashBox();
            PluginHelpers.Debug(PluginContext.Log, string.Format("OpenDrawer ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
        }

        /// <summary>
        /// Without a worker the drawer is reported as open.
        /// </summary>
        public bool IsDrawerOpened() {
            PluginHelpers.Debug(PluginContext.Log, string.Format("IsDrawerOpened ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            return _worker?.CashBoxStatus() ?? true;
        }

        /// <summary>
        /// Advertises only the PrintLastCheque command, although DirectIo also accepts SetDateTime.
        /// </summary>
        public QueryInfoResult GetQueryInfo() {
            PluginHelpers.Debug(PluginContext.Log, string.Format("GetQueryInfo ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            return new QueryInfoResult(new List<SupportedCommand> {
                    new SupportedCommand("PrintLastCheque",
                    "Печать последнего чека")}, false);
        }

        /// <summary>
        /// PrintLastCheque reprints the last document through Print, and SetDateTime forces the
        /// device clock to PC time. Any other command code returns an empty DirectIoResult.
        /// </summary>
        public DirectIoResult DirectIo(DirectIoTask directIoTask, IUser user, IViewManager vm) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("DirectIo ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            CheckConnect();

            var result = new DirectIoResult();
            switch (directIoTask.CommandCode) {
                case "PrintLastCheque":
                    try {
                        _worker?.Print();
                        result = new DirectIoResult(null,
                            new Dictionary<string, string> { { "OK", "Выполнена печать последнего чека." } });
                    } catch (SolrerexException solrerexException) {
                        PluginContext.Log.Error("DoCheque (SolrerexException) :: " + solrerexException.Message + ".");
                        throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
                    } catch (Exception exception) {
                        PluginContext.Log.Error("DoCheque (Exception) :: " + exception.Message + ".");
                        throw new DeviceException(999, exception.Message);
                    }
                    break;
                case "SetDateTime":
                    SetDateTimeIfDifference(true);                    
                    result = new DirectIoResult(null,
                        new Dictionary<string, string> { { "OK", "Время синхронизированно" } });
                    break;
            }
            PluginHelpers.Debug(PluginContext.Log, string.Format("DirectIo ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            return result;
        }

        /// <summary>
        /// Compares the device and PC clocks, always posts both times as a notification, and writes
        /// PC time to the device when they differ by more than two minutes. A missing reading
        /// throws and ends as DeviceException 999.
        /// </summary>
        private void SetDateTimeIfDifference(bool sync = false) {
            try {
                DateTime pcDateTime = DateTime.Now;
                var ccrDateTime = _worker?.GetDateTime();
                if (ccrDateTime == null) {
                    throw new Exception("Дата и время не получены от принтера");
                }

                string infoMsg = $"Текущее время на терминале {pcDateTime:yyyy-MM-dd HH:mm:ss}.\n";
                infoMsg += $"Время на ККТ '{CashRegisterInfo.FriendlyName}' {ccrDateTime:yyyy-MM-dd HH:mm:ss}.";
                PluginContext.Operations.AddNotificationMessage(infoMsg, CashRegisterInfo.FriendlyName);
                PluginContext.Log.Info(infoMsg.Replace("\n", " "));
                TimeSpan diff = ccrDateTime.Value - pcDateTime;
                int needMinutes = 2;
                if (sync) {
                    needMinutes = -1;
                }
                // With sync the threshold is -1, so even a 10-second drift is corrected. Otherwise
                // a device 3.5 minutes ahead is reset with a message naming the drift, and a
                // 1-minute drift is left alone.
                if (Math.Abs(diff.TotalMinutes) > needMinutes) {
                    _worker?.SetDateTime(pcDateTime);
                    string sDiff = String.Empty;
                    if (!sync) {
                        sDiff = $"Обнаружено расхождение в {Math.Abs(diff.TotalMinutes)} минут(ы).\n";
                    }
                    string setMsgStr = $"{sDiff}Установлено новое время {pcDateTime:yyyy-MM-dd HH:mm:ss} на ККТ '{CashRegisterInfo.FriendlyName}'";
                    PluginContext.Operations.AddNotificationMessage(setMsgStr, CashRegisterInfo.FriendlyName);
                    PluginContext.Log.Warn(setMsgStr.Replace("\n", " "));
                }
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error("DoCheque (SolrerexException) :: " + solrerexException.Message + ".");
                throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
            } catch (Exception exception) {
                PluginContext.Log.Error("DoCheque (Exception) :: " + exception.Message + ".");
                throw new DeviceException(999, exception.Message);
            }
        }

        /// <summary>
        /// Turns an item's marking data into tag packets. An Ffd12 code of the form
        /// code###key:value|||key:value gives one packet per pair with exactly one colon, plus
        /// "2000" set to the code part when no pair supplied it, so "A###2000:B|||1162:C" gives
        /// 2000=B and 1162=C. Without exactly one ### separator, CommodityMark and then GtinCode
        /// serve as "2000"; with neither, the dictionary is empty. A repeated key makes Add throw.
        /// </summary>
        private static Dictionary<string, string> GetMark(ChequeSale item, bool debug) {
            var packets = new Dictionary<string, string>();
            bool parsed = false;
            if (!string.IsNullOrEmpty(item.Ffd12?.MarkingCode)) {
                string[] parts = item.Ffd12.MarkingCode.Split(new[] { "###" }, StringSplitOptions.None);
                if (parts.Length == 2) {
                    foreach (string pair in parts[1].Split(new[] { "|||" }, StringSplitOptions.None)) {
                        string[] keyValue = pair.Split(':');
                        if (keyValue.Length == 2) {
                            packets.Add(keyValue[0], keyValue[1]);
                        }
                    }
                    if (!packets.ContainsKey("2000")) {
                        packets.Add("2000", parts[0]);
                    }
                    parsed = true;
                }
            }

            if (!parsed) {
                if (!string.IsNullOrEmpty(item.CommodityMark)) {
                    packets.Add("2000", item.CommodityMark);
                } else if (!string.IsNullOrEmpty(item.GtinCode)) {
                    packets.Add("2000", item.GtinCode);
                }
            }
            PluginHelpers.Debug(PluginContext.Log, "GetMark :: " + JsonConvert.SerializeObject(packets), debug);
            return packets;
        }

        /// <summary>
        /// Chooses the unit code and waiting marking state for an item. The unit name comes from
        /// the host product, or "шт" when that is unknown, and is translated through the unit
        /// dictionary, with the default unit as the fallback.
        /// </summary>
        private (EnumWaitingMarkingState, string) GetEnumMarkingState(ChequeSale saleItem, bool isRefund) {
            PluginContext.Log.Info("GetEnumMarkingState :: started.");
            var defUnit = _defaultUnitName;
            string unitName = PluginContext.Operations.TryGetProductById(saleItem.ProductId)?.MeasuringUnit?.Name ?? "шт";
            if (SyveTia.Extensions.UnitDict.TryGetValue(unitName, out var retUnit)) {
                defUnit = retUnit;
                PluginContext.Log.Info($"GetEnumMarkingState :: Товар: '{saleItem.Name}' ед.из. '{unitName}'." +
                    $"В словаре  найдено. Установлено значение '{defUnit}'.");
            } else {
                PluginContext.Log.Warn($"GetEnumMarkingState :: Товар: '{saleItem.Name}' ед.из. '{unitName}'." +
                    $"В словаре не найдено. Установлено значение '{defUnit}'.");
            }
            EnumWaitingMarkingState retState;
            if (isRefund) {
                // Amount % 1 is zero only for whole numbers: 2 gives a unit state and 0.5 a weight
                // state. A null amount counts as 0 and so as whole.
                retState = (saleItem?.Amount ?? 0) % 1 == 0
                    ? EnumWaitingMarkingState.RefundUnitPercentCode
                    : EnumWaitingMarkingState.RefundWeighPercentCode;
            } else {
                retState = (saleItem?.Amount ?? 0) % 1 == 0
                ? EnumWaitingMarkingState.UnitPercentCode
                : EnumWaitingMarkingState.WeighPercentCode;
            }
            PluginContext.Log.Info($"GetEnumMarkingState :: finished. Значение ST='{retState}'");
            return (retState, defUnit);
        }

        /// <summary>
        /// Runs the test marking check for one sale and returns its result, or null when the item
        /// has no marking code. The device's marking state is reset afterwards.
        /// </summary>
        public CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task, IUser cashier) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("CheckFfd12Marking ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            var ms = GetEnumMarkingState(task.ChequeSale, false);
            var markingCodeData = BuildMarkingCodeData(ms, task.ChequeSale, true);
            PluginHelpers.Debug(PluginContext.Log, string.Format("CheckFfd12Marking ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            return markingCodeData.Item1;
        }

        /// <summary>
        /// Bill cheques print nothing here; only the current register data is returned.
        /// </summary>
        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("DoBillCheque ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            return GetCashRegisterDataExt();
        }

        /// <summary>
        /// Customer display calls only log; nothing is sent to the device.
        /// </summary>
        public void CustomerDisplayIdle(TimeSpan timeToIdle) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("CustomerDisplayIdle ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
        }

        public void CustomerDisplayText(CustomerDisplayTextTask task) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("CustomerDisplayText ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
        }

        /// <summary>
        /// Font widths come from the table built in Start, so this throws if Start never filled it.
        /// </summary>
        public CashRegisterDriverParameters GetCashRegisterDriverParameters() {
            PluginContext.Log.Info("GetCashRegisterDriverParameters :: started");
            var ret = new CashRegisterDriverParameters {
                CanPrintText = true,
                CanPrintBarcode = true,
                CanPrintLogo = true,
                CanPrintQRCode = true,
                CanUseFontSizes = true,
                Font0Width = SolrerexFont["f0"].Length,
                Font1Width = SolrerexFont["f1"].Length,
                Font2Width = SolrerexFont["f2"].Length,
                IsCancellationSupported = false,
                ZeroCashOnClose = true,
                SupportsPayInAfterSessionClose = false,
                IsBillTaskSupported = false,
                NeedToCheckBillNumber = false,
                IsRegisterStatusSupported = true,
                PrintNonFiscalPrepayCheque = true,
                IsCustomDuplicateCheckSupported = false,
                PrintDetailedChequeWithPrepay = true
            };
            PluginHelpers.DebugJson(PluginContext.Log, ret);
            PluginContext.Log.Info("GetCashRegisterDriverParameters :: finished");
            return ret;
        }

        /// <summary>
        /// Chooses the taxation system from the codes registered on the device in T1062, read as
        /// comma-separated integers, with unparsable parts dropped. A task value wins if it is
        /// registered and fails if not. Without a task value, a single registered code is used and
        /// anything else fails, listing the codes and the terminal group. So "1" with no task value
        /// gives 1, while "1,4" fails.
        /// </summary>
        private EnumTaxationSystem CheckTaxSystemInAllow(ChequeTask task) {
            EnumTaxationSystem? useSystem = null;
            string termName = PluginContext.Operations.GetHostTerminalsGroup().Name;

            // A missing registration answer becomes an empty string, which yields one empty part.
            // That part fails to parse, leaving no registered codes.
            string[] sa = (_worker?.GetRegData()?.T1062 ?? string.Empty).Split(',');
            if (sa.Length == 0) {
                throw new DeviceException("В ККТ не указаны СНО.");
            }
            List<EnumTaxationSystem> enTaxs = new List<EnumTaxationSystem>();
            foreach (string s in sa) {
                try {
                    int taxInt = Convert.ToInt32(s);
                    enTaxs.Add((EnumTaxationSystem)taxInt);
                } catch {
                    //ignore
                }
            }

            // Exactly one registered code becomes the default.
            if (enTaxs.Count == 1) {
                useSystem = enTaxs[0];
            }

            if (!task.TaxationSystem.HasValue && !useSystem.HasValue) {
                throw new DeviceException("На ККТ зарегистрировано более 1 системы СНО: " +
                    string.Join(", ", enTaxs.Select(x => "'" + x.GetEnumMemberValue() + "'")) +
                    ". Перейдите в настройки бэк-офиса и настройте СНО для терминальной группы '" +
                    termName + "'.");
            } else {
                if (task.TaxationSystem.HasValue) {
                    if (enTaxs.Contains((EnumTaxationSystem)task.TaxationSystem.Value)) {
                        useSystem = (EnumTaxationSystem)task.TaxationSystem.Value;
                    } else {
                        throw new DeviceException(
                      "В чеке задана СНО, которая не зарегистрирована на ККТ. Настройте СНО на ККТ.");
                    }
                }
            }
            // useSystem always has a value here, since every path that leaves it null has thrown.
            PluginHelpers.Debug(PluginContext.Log, "Используется СНО :" + useSystem.Value.GetEnumMemberValue(), _debug);
            return useSystem.Value;
        }

        private static bool IsRefundOrCancellation(ChequeTask task) {
            return task.IsCancellation || task.IsRefund;
        }

        /// <summary>
        /// Maps the correction document type to a check type: Receipt 0, Spend 1,
        /// CashReceiptRegistry 2, CashSpendRegistry 3. A refund or cancellation turns 0 into 2 and
        /// 1 into 3 and leaves 2 and 3 as they are, so a refunded Spend gives 3.
        /// </summary>
        private static int ResolveCorrectionCheckType(CorrectionDocumentType documentType, bool isRefund, bool isCancellation) {
            var checkType = documentType switch
            {
                CorrectionDocumentType.Receipt => 0,
                CorrectionDocumentType.CashReceiptRegistry => 2,
                CorrectionDocumentType.Spend => 1,
                CorrectionDocumentType.CashSpendRegistry => 3,
                _ => throw new ArgumentOutOfRangeException(nameof(documentType), documentType, null)
            };

            if (isRefund || isCancellation) {
                checkType = checkType switch {
                    0 => 2,
                    1 => 3,
                    _ => checkType
                };
            }

            return checkType;
        }

        /// <summary>
        /// Check types 0 to 3 map to Income, Expense, ReturnIncome and ReturnExpense, and any other
        /// number throws. Combined with the method above, a refunded Receipt ends as ReturnIncome.
        /// </summary>
        private static EnumCorrectionCalculationSign MapCorrectionCheckTypeToSign(int checkType) {
            return checkType switch {
                0 => EnumCorrectionCalculationSign.Income,
                1 => EnumCorrectionCalculationSign.Expense,
                2 => EnumCorrectionCalculationSign.ReturnIncome,
                3 => EnumCorrectionCalculationSign.ReturnExpense,
                _ => throw new ArgumentOutOfRangeException(nameof(checkType), checkType, null)
            };
        }

        /// <summary>
        /// FFD 1.0 corrections are rejected after the task is logged.
        /// </summary>
        public void DoFfd10Correction(Ffd10CorrectionTask task, IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("DoFfd10Correction ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            PluginHelpers.Debug(PluginContext.Log, task, _debug);
            throw new NotSupportedException();
        }

        /// <summary>
        /// Prints a fiscal correction cheque with the same cancel, cashier and taxation steps as a
        /// sale. OpenFiscalCorrection takes the sign, the reason and the referenced document; items
        /// with marking data, surcharge and discount lines, and payments follow. The finally block
        /// pushes OFD and OISM data, and the returned data has no fiscal sign.
        /// </summary>
        public CashRegisterResult DoFfd11Correction(Ffd11CorrectionTask task, IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("DoFfd11Correction ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            PluginHelpers.Debug(PluginContext.Log, task, _debug);
            try {
                CheckConnect();
                CancelCheque();

                SetCashier(task.CashierName, task.CashierTaxpayerId);
                EnumTaxationSystem useTaxationSystem = CheckTaxSystemInAllow(task);

                // Only the Commited and Prescribed reasons are accepted; others throw and end as
                // DeviceException 999.
                var needCorrect = task.CorrectionReason switch {
                    CorrectionReason.Commited => EnumCorrectionType.Independent,
                    CorrectionReason.Prescribed => EnumCorrectionType.Prescribed,
                    _ => throw new ArgumentOutOfRangeException()
                };


                bool isRef = task.IsRefund;
                bool isCanc = task.IsCancellation;
                EnumCorrectionCalculationSign useSign = MapCorrectionCheckTypeToSign(ResolveCorrectionCheckType(
                    task.DocumentType, isRef, isCanc));

                string timezoneOffset = null;
                if (_fwVersion > new Version("1.2.17")) {
                    int delta = (TimeZoneInfo.Local.BaseUtcOffset.Hours - 1);
                    timezoneOffset = string.Format("{0}", delta);
                }

                // Only the part of DocumentDate before the first space is passed, so any time part
                // is dropped. The timezone argument follows the same firmware rule as in DoCheque.
                _worker?.OpenFiscalCorrection(useSign,
                    useTaxationSystem,
                    needCorrect,
                    task.SettlementAddress,
                    task.SettlementPlace,
                    task.DocumentDate.Split(' ')[0],
                    task.DocumentNumber, timezoneOffset

                );
                if (!string.IsNullOrEmpty(task.AdditionalChequeAttribute)) {
                    _worker?.AddData(task.AdditionalChequeAttribute);
                }

                var listSale = task.Sales.GenerateNewChequeTaskSales();

                foreach (var saleItem in listSale) {
                    var ms = GetEnumMarkingState(saleItem, isRef || isCanc);
                    var packets = BuildMarkingCodeData(ms, saleItem).Item2;
                    string taxId = $"{PluginHelpers.FindTaxId(saleItem)}";
                    _worker?.AddFiscalItem(saleItem.Amount ?? decimal.Zero, taxId, ms.Item2,
                           saleItem.Price ?? decimal.Zero,
                           saleItem.Sum ?? decimal.Zero, saleItem.Name, packets,
                           GetCalculationMetod(saleItem.TransferType, DeviceName, _deviceId, _debug), "1");
                    // Unlike in DoCheque, item surcharge and discount lines are printed regardless
                    // of the additional-text setting.
                    string textLine = null;
                    if (saleItem.IncreaseSum > decimal.Zero) {
                        textLine = $"  * Надбавка {saleItem.IncreaseSum.Value:0.00} р.";
                    }

                    if (saleItem.DiscountSum > decimal.Zero) {
                        textLine = $"  * Скидка {saleItem.DiscountSum.Value:0.00} р.";
                    }

                    if (!string.IsNullOrEmpty(textLine)) {
                        _worker.AddLine(EnumLineThin.Thin);
                        _worker.AddForm(textLine, "000000");
                        _worker.AddLine(EnumLineThin.Thin);
                    }
                }

                decimal cardPayments = (task.CardPayments?.Sum(s => s.Sum)) ?? decimal.Zero;
                decimal itemsSum = listSale.Sum(x => x.Sum) ?? decimal.Zero;
                // changeSum is how far the items exceed the declared payments, and it is added to
                // cash below so the payments match the items. With items 1000, cash 600 and card
                // 300 it is 100, so cash 700 is sent. With cash 1200 alone it is -200, so cash
                // 1000 is sent and the negative case is logged.
                decimal changeSum = itemsSum - task.CashPayment - cardPayments - task.PrepaymentSum
                     - task.CreditSum - task.ConsiderationSum;

                if (changeSum < decimal.Zero) {
                    PluginContext.Log.Warn($"DoFfd11Correction :: Change exist {changeSum}");
                }

                string totalTextLine = null;
                if (task.IncreaseSum > decimal.Zero) {
                    totalTextLine = $"  * Общая надбавка {task.IncreaseSum.Value:0.00} р.";
                }

                if (task.DiscountSum > decimal.Zero) {
                    totalTextLine = $"  * Общая скидка {task.DiscountSum.Value:0.00} р.";
                }

                if (!string.IsNullOrEmpty(totalTextLine)) {
                    _worker.AddLine(EnumLineThin.Thin);
                    _worker.AddForm(totalTextLine, "000000");
                    _worker.AddLine(EnumLineThin.Thin);
                }

                _worker?.AddPayments(
                    task.CashPayment + changeSum,
                    task.CardPayments?.Sum(s => s.Sum),
                    task.PrepaymentSum,
                    task.CreditSum,
                    task.ConsiderationSum,
                    null);

                // The fiscal sign from closing is not kept here, unlike in DoCheque.
                _worker?.CloseFiscalCheque();
                _worker?.Print();

                PluginContext.Log.Info($"DoFfd11Correction :: finished");
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error("DoFfd11Correction (SolrerexException) :: " + solrerexException.Message + ".");
                throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
            } catch (Exception exception) {
                PluginContext.Log.Error("DoFfd11Correction (Exception) :: " + exception.Message + ".");
                throw new DeviceException(999, exception.Message);
            } finally {
                try {
                    SendDataToOfdAndOism(viewManager);
                } catch {
                    //ignored
                }
            }

            PluginHelpers.Debug(PluginContext.Log, string.Format("DoFfd11Correction ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            return GetCashRegisterDataExt();
        }

        /// <summary>
        /// Worker traffic reaches the log only while tracing is on.
        /// </summary>
        private void WorkerOnTransmissionEvent(string message) {
            if (_debug) {
                PluginContext.Log.Info(message);
            }
        }

        /// <summary>
        /// Sends the cashier name and taxpayer id; an empty name is replaced by a fixed default.
        /// Errors become DeviceException with the device code or 999.
        /// </summary>
        private void SetCashier(string cashierName, string inn, IViewManager vm = null) {
            PluginHelpers.Debug(PluginContext.Log, string.Format("SetCashier ({0} / {1}) :: stared.", DeviceName, _deviceId), _debug);
            try {
                _worker?.SetCashier(string.IsNullOrEmpty(cashierName) ? "iiko" : cashierName, inn);
            } catch (SolrerexException solrerexException) {
                PluginContext.Log.Error("SetCashier (SolrerexException) :: " + solrerexException.Message);
                throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
            } catch (Exception exception) {
                PluginContext.Log.Error("SetCashier (Exception) :: " + exception.Message);
                throw new DeviceException(999, exception.Message);
            }
        }

        /// <summary>
        /// Clears any unfinished document before a new one. A failed or empty read of the document
        /// state counts as Open, and an Open state gets one cancel before the cancel that always
        /// follows. Device error 37 is ignored; other device errors keep their code, and anything
        /// else becomes 999.
        /// </summary>
        private void CancelCheque() {
            PluginHelpers.Debug(PluginContext.Log, string.Format("CancelCheque ({0} / {1}) :: started.", DeviceName, _deviceId), _debug);
            try {
                var st = EnumDocumentStatusState.Open;
                try {
                    st = _worker?.GetCurrentDocumentStatus()?.State ?? EnumDocumentStatusState.Open;
                } catch { }

                PluginHelpers.Debug(PluginContext.Log, $"CancelCheque :: Status: {st}", _debug);
                if (st == EnumDocumentStatusState.Open) {
                    _worker?.CancelCheque();
                }
                _worker?.CancelCheque();
                PluginHelpers.Debug(PluginContext.Log, "CancelCheque :: finished.", _debug);
            } catch (SolrerexException solrerexException) {
                if (solrerexException.ErrorCode != 37) {
                    PluginContext.Log.Error("CancelCheque (SolrerexException) :: " + solrerexException.Message + ".");
                    throw new DeviceException(solrerexException.ErrorCode, solrerexException.Message);
                }
            } catch (Exception exception) {
                PluginContext.Log.Error("CancelCheque (Exception) :: " + exception.Message + ".");
                throw new DeviceException(999, exception.Message);
            } finally {
                PluginHelpers.Debug(PluginContext.Log, string.Format("CancelCheque ({0} / {1}) :: finished.", DeviceName, _deviceId), _debug);
            }
        }

        /// <summary>
        /// Fiscal tag lookup is not supported and always throws.
        /// </summary>
        public FiscalTagsResult GetDocumentFiscalTags(GetFiscalTagsTask task, IUser cashier) {
            throw new NotSupportedException();
        }
    }
}
