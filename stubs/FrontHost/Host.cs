// Stand-in for the point-of-sale host program: the host side that the plug-ins call, filled plainly.
// The cashier is fixed, popups and messages are printed and answered OK, the register's printing
// device carries the register's name, and products and orders come from the task files.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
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
        public readonly Dictionary<Guid, HostOrder> Orders = new Dictionary<Guid, HostOrder>();
        public readonly List<HostButton> Buttons = new List<HostButton>();
        public readonly List<string> ExternalData = new List<string>();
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
        public IOrder TryGetOrderById(Guid orderId) => Orders.TryGetValue(orderId, out var order) ? order : null;
        public IOrder GetOrderById(Guid orderId) => TryGetOrderById(orderId) ?? throw new KeyNotFoundException("No order " + orderId);

        // An order read from a task file, as the host keeps it once it is closed.
        public PastOrder GetPastOrder(Guid orderId)
        {
            var order = Orders.TryGetValue(orderId, out var o) ? o : throw new KeyNotFoundException("No past order " + orderId);
            return new PastOrder
            {
                Number = order.Number,
                OpenTime = order.OpenTime,
                Payments = order.Payments.Select(sum => new PastOrderPayment { Sum = sum }).ToList(),
                Items = order.Items.Cast<IOrderProductItem>().Select(i => new PastOrderItem { Product = i.Product }).ToList()
            };
        }

        // The order a cheque task belongs to: its sales, with the products of the task files.
        public void AddOrder(ChequeTask task)
        {
            if (task.IsRefund && Orders.ContainsKey(task.OrderId))
            {
                return; // a refund of an order already closed keeps that order
            }

            Orders[task.OrderId] = new HostOrder
            {
                Id = task.OrderId,
                Number = task.OrderNumber,
                OpenTime = task.OpenTime,
                ResultSum = task.ResultSum,
                Cashier = new Cashier { Name = task.CashierName },
                Payments = task.CashPayments.Concat(task.CardPayments).Select(p => p.Sum).ToList(),
                Items = task.Sales.Select(sale => (IOrderItem)new HostOrderItem
                {
                    Product = TryGetProductById(sale.ProductId) ?? new HostProduct { Id = sale.ProductId, Name = sale.Name, Price = sale.Price ?? 0 },
                    ResultSum = sale.Sum ?? 0
                }).ToList()
            };
        }

        public ITerminalsGroup GetHostTerminalsGroup() => new DeviceName("Terminal group");
        public ITerminalSettings GetHostTerminalSettings() => throw new NotSupportedException();
        public IRestaurant GetHostRestaurant() => new Restaurant();
        public IEnumerable<IPaymentType> GetPaymentTypes() => Enumerable.Empty<IPaymentType>();
        public void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials)
        {
            ExternalData.Add(key + ": " + item.Value);
            Console.WriteLine($"HOST order {order?.Id} data {key}: {item.Value}");
        }
        public ICredentials GetDefaultCredentials() => null;

        public (Guid, IDisposable) AddButtonToPaymentScreen(string caption, bool isChecked, bool isEnabled,
            Action<(IOrder, IOperationService, IViewManager)> callback, string iconGeometry)
        {
            var button = new HostButton { Id = Guid.NewGuid(), Caption = caption, IsChecked = isChecked, Callback = callback };
            Buttons.Add(button);
            return (button.Id, new Subscription(() => Buttons.Remove(button)));
        }

        public void UpdatePaymentScreenButtonState(Guid buttonId, string caption = null, bool? isChecked = null)
        {
            foreach (var button in Buttons.Where(b => b.Id == buttonId))
            {
                button.Caption = caption ?? button.Caption;
                button.IsChecked = isChecked ?? button.IsChecked;
            }
        }

        private sealed class Subscription : IDisposable
        {
            private readonly Action _dispose;
            public Subscription(Action dispose) => _dispose = dispose;
            public void Dispose() => _dispose();
        }
    }

    public sealed class HostButton
    {
        public Guid Id;
        public string Caption;
        public bool IsChecked;
        public Action<(IOrder, IOperationService, IViewManager)> Callback;
    }

    public sealed class HostOrder : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public DateTime OpenTime { get; set; }
        public decimal ResultSum { get; set; }
        public IUser Cashier { get; set; }
        public IEnumerable<IOrderItem> Items { get; set; } = new List<IOrderItem>();
        public List<decimal> Payments { get; set; } = new List<decimal>();
    }

    public sealed class HostOrderItem : IOrderProductItem
    {
        public IProduct Product { get; set; }
        public decimal ResultSum { get; set; }
    }

    public sealed class Restaurant : IRestaurant
    {
        public string LegalName => "FrontHost Restaurant";
        public string TaxId => "NIP 0000000000";
    }

    // A product tag "group: value" from the task file's Tags object.
    public sealed class HostTag : IProductTag, IProductTagGroup
    {
        public HostTag(string group, string value) { Name = group; Value = value; }
        public IProductTagGroup Group => this;
        public string Name { get; }
        public string Value { get; }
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
        public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();
        public IEnumerable<IProductTag> ProductTags => Tags.Select(t => new HostTag(t.Key, t.Value));
    }

    public sealed class Cashier : IUser
    {
        public string Name { get; set; } = "Кассир";
        public string Code { get; set; } = "1";
    }

    // Prints every popup; questions are answered with the first button (OK), keyboard dialogs with KeyboardAnswer.
    public sealed class ConsoleViewManager : IViewManager
    {
        public readonly List<string> Shown = new List<string>();
        public string KeyboardAnswer;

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
            Show("input", title + ": " + (KeyboardAnswer ?? initialText));
            return new StringInputDialogResult(KeyboardAnswer ?? initialText);
        }

        private void Show(string kind, string text)
        {
            Shown.Add(text);
            Console.WriteLine($"HOST {kind}: {text}");
        }
    }
}
