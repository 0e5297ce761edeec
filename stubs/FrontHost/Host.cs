// Stand-in for the point-of-sale host program: the host side that the plug-ins call, filled plainly.
// The cashier is fixed, popups and messages are printed and answered OK, the register's printing
// device carries the register's name, and products come from the task files.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace FrontHost
{
    public sealed class HostOperations : IOperationService
    {
        public readonly List<ICashRegisterFactory> Factories = new List<ICashRegisterFactory>();
        public readonly List<string> Messages = new List<string>();
        public readonly Dictionary<Guid, HostProduct> Products = new Dictionary<Guid, HostProduct>();
        public string RegisterName = "ККТ";

        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory)
        {
            Factories.Add(factory);
            return new Subscription(() => Factories.Remove(factory));
        }

        public void AddErrorMessage(string message, string source, TimeSpan? timeout = null) => Add("error", message, source);
        public void AddWarningMessage(string message, string source, TimeSpan? timeout = null) => Add("warning", message, source);
        public void AddNotificationMessage(string message, string source, TimeSpan? timeout = null) => Add("notification", message, source);

        private void Add(string kind, string message, string source)
        {
            Messages.Add(kind + ": " + message);
            Console.WriteLine($"HOST {kind} [{source}]: {message}");
        }

        public ICashRegisterInfo TryGetCashRegisterInfoById(Guid deviceId) => new DeviceName(RegisterName);
        public IEnumerable<IPrintingDeviceInfo> GetPrintingDeviceInfos() => new[] { new DeviceName(RegisterName) };
        public Document FormatDocumentOnPrintingDevice(IPrintingDeviceInfo device, Document document) => document;
        public IProduct TryGetProductById(Guid productId) => Products.TryGetValue(productId, out var p) ? p : null;
        public IOrder TryGetOrderById(Guid orderId) => null;
        public IOrder GetOrderById(Guid orderId) => throw new KeyNotFoundException("No order " + orderId);
        public PastOrder GetPastOrder(Guid orderId) => null;
        public ITerminalsGroup GetHostTerminalsGroup() => new DeviceName("Terminal group");
        public ITerminalSettings GetHostTerminalSettings() => throw new NotSupportedException();
        public IRestaurant GetHostRestaurant() => throw new NotSupportedException();
        public IEnumerable<IPaymentType> GetPaymentTypes() => Enumerable.Empty<IPaymentType>();
        public void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials) { }
        public ICredentials GetDefaultCredentials() => null;

        public (Guid, IDisposable) AddButtonToPaymentScreen(string caption, bool isChecked, bool isEnabled,
            Action<(IOrder, IOperationService, IViewManager)> callback, string iconGeometry) => throw new NotSupportedException();

        public void UpdatePaymentScreenButtonState(Guid buttonId, string caption = null, bool? isChecked = null) { }

        private sealed class Subscription : IDisposable
        {
            private readonly Action _dispose;
            public Subscription(Action dispose) => _dispose = dispose;
            public void Dispose() => _dispose();
        }
    }

    public sealed class DeviceName : ICashRegisterInfo, IPrintingDeviceInfo, ITerminalsGroup
    {
        public DeviceName(string name) => FriendlyName = name;
        public string FriendlyName { get; }
        public string Name => FriendlyName;
        public CashRegisterCloseEncashmentSetup CloseEncashmentSetup => CashRegisterCloseEncashmentSetup.None;
    }

    public sealed class HostProduct : IProduct, IMeasuringUnit
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public ProductType Type { get; set; }
        public string Unit { get; set; }
        IMeasuringUnit IProduct.MeasuringUnit => Unit == null ? null : this;
        string IMeasuringUnit.Name => Unit;
        public IEnumerable<IProductTag> ProductTags => Enumerable.Empty<IProductTag>();
    }

    public sealed class Cashier : IUser
    {
        public string Name { get; set; } = "Кассир";
        public string Code { get; set; } = "1";
    }

    // Prints every popup; questions are answered with the first button (OK).
    public sealed class ConsoleViewManager : IViewManager
    {
        public readonly List<string> Shown = new List<string>();

        public void ShowOkPopup(string title, string message) => Show("popup", title + ": " + message);
        public void ShowErrorPopup(string message) => Show("error popup", message);
        public void ShowClosePopup(string title, string message) => Show("popup", title + ": " + message);
        public void ChangeProgressBarMessage(string message) => Show("progress", message);

        public bool ShowOkCancelPopup(string title, string message, string okText = null, string cancelText = null)
        {
            Show("question", $"{title}: {message} [{okText ?? "OK"}]");
            return true;
        }

        public InputDialogResult ShowExtendedKeyboardDialog(string title, string initialText, bool isMultiline, int maxLength,
            bool capitalize, bool enableCardSlider, bool enableBarcode, bool isPassword, string hint, string placeholder)
        {
            Show("input", title);
            return new StringInputDialogResult(initialText);
        }

        private void Show(string kind, string text)
        {
            Shown.Add(text);
            Console.WriteLine($"HOST {kind}: {text}");
        }
    }
}
