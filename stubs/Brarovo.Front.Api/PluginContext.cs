// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public static class PluginContext
    {
        private static readonly ILog DefaultLog = new ConsoleLog();

        public static ILog Log { get; private set; } = DefaultLog;

        public static IOperationService Operations { get; private set; }

        public static bool IsShutdown { get; private set; }

        // Not set by the runner: nothing calls them (004's context wrapper hands them on).
        public static INotificationService Notifications { get; private set; }

        public static IPluginIntegrationService Integration { get; private set; }

        // Called by whoever plays the host before a plug-in is created; a null log keeps the console log.
        public static void Initialize(IOperationService operations, ILog log = null)
        {
            Operations = operations;
            Log = log ?? DefaultLog;
            IsShutdown = false;
        }

        public static void Shutdown()
        {
            IsShutdown = true;
            Log.Info("PluginContext.Shutdown requested by the plug-in.");
        }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
        void InfoFormat(string format, params object[] args);
        void WarnFormat(string format, params object[] args);
    }

    // Default log: one line per message on Console.Out, prefixed with the level.
    internal sealed class ConsoleLog : ILog
    {
        public void Info(string message) => Write("INFO ", message);
        public void Warn(string message) => Write("WARN ", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + Environment.NewLine + exception);
        public void InfoFormat(string format, params object[] args) => Write("INFO ", Format(format, args));
        public void WarnFormat(string format, params object[] args) => Write("WARN ", Format(format, args));

        // Plug-ins pass already interpolated text (with braces) and no args, so format only when there are args.
        private static string Format(string format, object[] args) =>
            args != null && args.Length > 0 ? string.Format(format, args) : format;

        private static void Write(string level, string message) => Console.Out.WriteLine(level + " " + message);
    }

    public interface IOperationService
    {
        IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory);
        void AddErrorMessage(string message, string source, TimeSpan? timeout = null);
        void AddWarningMessage(string message, string source, TimeSpan? timeout = null);
        void AddNotificationMessage(string message, string source, TimeSpan? timeout = null);
        ICashRegisterInfo TryGetCashRegisterInfoById(Guid deviceId);
        IEnumerable<IPrintingDeviceInfo> GetPrintingDeviceInfos();
        Document FormatDocumentOnPrintingDevice(IPrintingDeviceInfo device, Document document);
        IProduct TryGetProductById(Guid productId);
        IOrder TryGetOrderById(Guid orderId);
        IOrder GetOrderById(Guid orderId);
        PastOrder GetPastOrder(Guid orderId);
        ITerminalsGroup GetHostTerminalsGroup();
        ITerminalSettings GetHostTerminalSettings();
        IRestaurant GetHostRestaurant();
        IEnumerable<IPaymentType> GetPaymentTypes();
        void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials);
        ICredentials GetDefaultCredentials();
        (Guid, IDisposable) AddButtonToPaymentScreen(string caption, bool isChecked, bool isEnabled,
            Action<(IOrder, IOperationService, IViewManager)> callback, string iconGeometry);
        void UpdatePaymentScreenButtonState(Guid buttonId, string caption = null, bool? isChecked = null);
    }

    public interface IOperationDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
    }

    public interface INotificationService
    {
    }

    public interface IPluginIntegrationService
    {
    }
}
