// Stand-in for the point-of-sale host program: loads one plug-in as the host does, takes the
// factory it registers, creates and starts one register, and runs typed commands against it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FrontHost
{
    public sealed class PluginHost : IDisposable
    {
        public readonly HostOperations Operations = new HostOperations();
        public readonly ConsoleViewManager View = new ConsoleViewManager();
        public readonly Cashier Cashier = new Cashier();
        public IFrontPlugin Plugin { get; private set; }
        public ICashRegisterFactory Factory { get; private set; }
        public ICashRegister Register { get; private set; }

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new DocumentConverter() },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static PluginHost Load(Assembly assembly)
        {
            var host = new PluginHost();
            PluginContext.Initialize(host.Operations);
            var type = assembly.GetTypes().Single(t => typeof(IFrontPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            host.Plugin = (IFrontPlugin)Activator.CreateInstance(type);
            host.Factory = host.Operations.Factories.FirstOrDefault()
                ?? throw new InvalidOperationException("The plug-in registered no cash register factory.");
            return host;
        }

        // Each "Name=Value" changes the default setting of that name; a list setting gets the named value as default.
        public ICashRegister Start(IEnumerable<string> settings)
        {
            var deviceSettings = (CashRegisterSettings)Factory.DefaultDeviceSettings;
            foreach (var pair in settings)
            {
                var parts = pair.Split(new[] { '=' }, 2);
                var setting = deviceSettings.Settings.FirstOrDefault(s => s.Name == parts[0])
                    ?? throw new ArgumentException("No setting " + parts[0]);
                switch (setting)
                {
                    case DeviceNumberSetting number: number.Value = decimal.Parse(parts[1], CultureInfo.InvariantCulture); break;
                    case DeviceStringSetting text: text.Value = parts[1]; break;
                    case DeviceBooleanSetting flag: flag.Value = bool.Parse(parts[1]); break;
                    case DeviceCustomEnumSetting list:
                        if (list.Values.All(v => v.Name != parts[1])) throw new ArgumentException($"No value {parts[1]} in {parts[0]}");
                        list.Values.ForEach(v => v.IsDefault = v.Name == parts[1]);
                        break;
                }
            }

            deviceSettings.FriendlyName = Operations.RegisterName = Factory.Description;
            Register = Factory.Create(Guid.NewGuid(), deviceSettings);
            Register.Start();
            return Register;
        }

        public object Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : null;
            var ffd = Register as IFfdCashRegister;
            switch (parts[0])
            {
                case "cheque": return Register.DoCheque(ReadTask<ChequeTask>(arg), View, new OperationData(), Operations);
                case "button": return PressButton(arg);
                case "correction": return ffd.DoFfd11Correction(ReadTask<Ffd11CorrectionTask>(arg), Cashier, View);
                case "open-session": return Register.DoOpenSession(new OpenSessionTask { CashierName = Cashier.Name }, Cashier, View);
                case "x-report": return Register.DoXReport(new XReportTask { CashierName = Cashier.Name }, Cashier, View);
                case "z-report": return Register.DoZReport(null, new ZReportTask { CashierName = Cashier.Name }, Cashier, View);
                case "pay-in": return Register.DoPayIn(new PayInTask { Sum = Sum(arg) }, Cashier, View);
                case "pay-out": return Register.DoPayOut(new PayOutTask { Sum = Sum(arg) }, Cashier, View);
                case "print": return Register.PrintText(new PrintTextTask { Document = new Document(XElement.Load(arg)) }, Cashier, View);
                case "marking":
                    var sale = new ChequeSale { Name = "Marked item", Amount = 1, Price = 1, Sum = 1, CommodityMark = arg, Ffd12 = new ChequeSaleFfd12 { MarkingCode = arg } };
                    return ffd.CheckFfd12Marking(new CheckFfd12MarkingTask { ChequeSale = sale }, Cashier);
                case "status": return Register.GetCashRegisterStatus(new GetCashRegisterStatusTask());
                case "data": return Register.GetCashRegisterData();
                case "drawer": Register.OpenDrawer(Cashier, View); return "opened";
                case "drawer-state": return Register.IsDrawerOpened();
                case "direct-io": return Register.DirectIo(new DirectIoTask { CommandCode = arg }, Cashier, View);
                case "query-info": return Register.GetQueryInfo();
                case "driver-params": return Register.GetCashRegisterDriverParameters();
                default: throw new ArgumentException("Unknown command " + parts[0]);
            }
        }

        // "button CAPTION ORDER-ID TEXT": presses the payment-screen button on the order (one read from a task
        // file, or a new one), answering its keyboard dialog with TEXT; gives the button's state.
        private object PressButton(string arg)
        {
            var parts = arg.Split(new[] { ' ' }, 3);
            var button = Operations.Buttons.FirstOrDefault(b => b.Caption == parts[0])
                ?? throw new ArgumentException("No button " + parts[0]);
            var id = Guid.Parse(parts[1]);
            var order = Operations.TryGetOrderById(id) ?? new HostOrder { Id = id, OpenTime = DateTime.Now, Cashier = Cashier };
            View.KeyboardAnswer = parts.Length > 2 ? parts[2] : null;
            try
            {
                button.Callback((order, Operations, View));
            }
            finally
            {
                View.KeyboardAnswer = null;
            }

            return new { button.Caption, button.IsChecked };
        }

        // A task file is the task in JSON; an optional "Products" array names the products (and units) it sells.
        public T ReadTask<T>(string file)
        {
            var json = JObject.Parse(File.ReadAllText(file));
            foreach (var product in json["Products"]?.ToObject<List<HostProduct>>() ?? new List<HostProduct>())
            {
                Operations.Products[product.Id] = product;
            }

            json.Remove("Products");
            var task = json.ToObject<T>(JsonSerializer.Create(JsonSettings));
            if (task is ChequeTask cheque)
            {
                Operations.AddOrder(cheque);
            }

            return task;
        }

        public static string ToJson(object result) => JsonConvert.SerializeObject(result, JsonSettings);

        public static string ErrorJson(Exception e) => ToJson(new
        {
            error = e.GetType().Name,
            code = (e as DeviceException)?.ErrorCode,
            message = e.Message
        });

        private static decimal Sum(string arg) => decimal.Parse(arg, CultureInfo.InvariantCulture);

        public void Dispose()
        {
            Register?.Stop();
            Plugin?.Dispose();
        }

        // The data a register keeps with one operation (the host hands it in again on a retry).
        private sealed class OperationData : IOperationDataContext
        {
            private string _data;
            public string GetCustomData() => _data;
            public void SetCustomData(string data) => _data = data;
        }

        // A Document travels in JSON as its markup text.
        private sealed class DocumentConverter : JsonConverter<Document>
        {
            public override Document ReadJson(JsonReader reader, Type objectType, Document existing, bool hasExisting, JsonSerializer serializer) =>
                reader.Value is string markup ? new Document(XElement.Parse(markup)) : null;

            public override void WriteJson(JsonWriter writer, Document value, JsonSerializer serializer) =>
                writer.WriteValue(value?.ToString());
        }
    }
}
