/*
 * Builds and holds the settings for a Novitus cash register device, with typed, name-based access
 * to the values currently in force. Public static fields define the default settings, and
 * GetDefaultDeviceSettings gathers them by reflection into a CashRegisterSettings object together
 * with the font width, protocol version, payment types and tax rates. The constructor installs
 * those defaults, and Update later replaces the whole settings object, raising
 * SendNipDocumentToKsefChanged when the SendNIPDocumentToKSeF flag flips. Every property reads
 * from the current object through GetSetting. Static initialization fetches the host's payment
 * types through PluginContext.Operations, so that must be available before this type is first
 * used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.CashRegisterFactories
{
    internal sealed class PluginCashRegisterSettings : IPluginCashRegisterSettings
    {
        /// <summary>
        /// Used both as the factory code and as the description of the default settings.
        /// </summary>
        private const string CashRegisterName = "Novitus Cash Register";
        private readonly ILog _log;

        /// <summary>
        /// Every public static field of this class must be a DeviceSetting, because
        /// GetDefaultDeviceSettings collects them all by reflection and casts each one, and a field
        /// of any other type would throw InvalidCastException there. Each field's Name is also the
        /// key that the matching property passes to GetSetting.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultConnectionInterface = new DeviceCustomEnumSetting
        {
            Name = "ConnectionInterface",
            Label = PluginResources.ConnectionInterface,
            Values =
                new List<DeviceCustomEnumSettingValue>
                {
                    new DeviceCustomEnumSettingValue
                    {
                        // The value names are the ConnectionType enum names, so a stored choice
                        // can be compared against ConnectionType.ToString(); COM is the
                        // preselected value.
                        Name = ConnectionType.COM.ToString(),
                        IsDefault = true,
                        Label = "COM"
                    },
                    new DeviceCustomEnumSettingValue
                    {
                        Name = ConnectionType.ETHERNET.ToString(),
                        IsDefault = false,
                        Label = "ETHERNET"
                    },
                }
        };

        public static readonly DeviceBooleanSetting DefaultInvoiceModeEnabled = new DeviceBooleanSetting
        {
            Name = "InvoiceModeEnabled",
            Value = true,
            Label = PluginResources.InvoiceModeEnabled
        };
        
        /// <summary>
        /// This Name, with its exact casing, is what SendNipDocumentToKsef looks up and what Update
        /// watches for changes.
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultSendNIPDocumentToKSeF = new DeviceBooleanSetting
        {
            Name = "SendNIPDocumentToKSeF",
            Label = PluginResources.SendNIPDocumentToKSeF,
            Value = true
        };

        public static readonly DeviceBooleanSetting DefaultShowPrintCashierName = new DeviceBooleanSetting
        {
            Name = "PrintCashierName",
            Value = true,
            Label = PluginResources.PrintCashierName
        };

        /// <summary>
        /// MaxLength 6 fits the default "COM30" (5 characters) and three-digit ports such as
        /// "COM123" (6).
        /// </summary>
        public static readonly DeviceStringSetting NovitusCOMPortSetting = new DeviceStringSetting
        {
            Name = "NovitusCOMPort",
            Label = PluginResources.SerialPort,
            Value = "COM30",
            MaxLength = 6
        };


        public static readonly DeviceNumberSetting NovitusCOMBaudRateSetting = new DeviceNumberSetting
        {
            Name = "NovitusCOMBaudRate",
            Label = PluginResources.BaudRate,
            Value = 19200,
            SettingKind = DeviceNumberSettingKind.DropDown
        };

        public static readonly DeviceStringSetting DefaultHostAddress = new DeviceStringSetting
        {
            Name = "HostAddress",
            Label = PluginResources.HostAddress,
            Value = ""
        };

        public static readonly DeviceNumberSetting DefaultHostPort = new DeviceNumberSetting
        {
            Name = "HostPort",
            Value = 0,
            Label = PluginResources.HostPort,
            SettingKind = DeviceNumberSettingKind.DropDown
        };

        public static readonly DeviceBooleanSetting DefaultShowContainerMessage = new DeviceBooleanSetting
        {
            Name = "ShowContainerMessage",
            Value = false,
            Label = PluginResources.ShowContainerMessage
        };

        public static readonly DeviceNumberSetting NovitusCommandTimeoutSetting = new DeviceNumberSetting
        {
            Name = "NovitusCommandTimeout",
            Label = PluginResources.TimeOutForCommand,
            Value = 4000
        };

        public static readonly DeviceBooleanSetting DefaultDebugModeSetting = new DeviceBooleanSetting
        {
            Name = "DebugModeSetting",
            Value = true,
            Label = PluginResources.EnableDebugLog
        };
        
        /// <summary>
        /// Default of 14, bounded by MinValue 0 and MaxValue 30.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultInvoicePaymentDueDate = new DeviceNumberSetting
        {
            Name = "InvoicePaymentDueDate",
            Value = 14,
            Label = PluginResources.InvoicePaymentDueDate,
            MaxValue = 30,
            MinValue = 0,
            SettingKind = DeviceNumberSettingKind.DropDown
        };
        
        /// <summary>
        /// Values is computed once, when the type is initialized, so payment types added to the
        /// host afterwards do not appear in this shared instance.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultPaymentTypeWithDueDateSetting = new DeviceCustomEnumSetting
        {
            Name = "PaymentTypeWithDueDateSetting",
            Label = PluginResources.PaymentTypeWithDueDateSetting,
            IsList = true,
            Values = GetListDeviceCustomEnumSettingValue()
        };
        
        /// <summary>
        /// The Name is plural ("InvoiceCopiesCounts") and must match the key used by the
        /// InvoiceCopiesCounts property.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultInvoiceCopiesCount = new DeviceNumberSetting
        {
            Name = "InvoiceCopiesCounts",
            Value = 0,
            Label = PluginResources.InvoiceCopiesCountText,
            MaxValue = 9,
            MinValue = 0,
            SettingKind = DeviceNumberSettingKind.DropDown
        };

        /// <summary>
        /// Replaced as a whole by Update, and every setting property reads through it, so the
        /// properties always reflect the most recent settings object.
        /// </summary>
        public DeviceSettings DeviceSettings { get; private set; }
        
        /// <summary>
        /// Holds Guid.Empty until UpdateDeviceId is called.
        /// </summary>
        public Guid DeviceId { get; private set; }
        /// <summary>
        /// Starts with an empty handler, so the delegate is not null even when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler<bool> SendNipDocumentToKsefChanged = (_, _) => { };
        
        public PluginCashRegisterSettings(IPluginContextWrapper pluginContext) 
        {
            // Defaults are installed at construction so that the properties return values before
            // the first Update.
            DeviceSettings = GetDefaultDeviceSettings();
            _log = pluginContext.Log;
        }
        
        public void Update(DeviceSettings settings)
        {
            _log.StartMethod("settings is", settings);
            // The old flag must be read before DeviceSettings is replaced; read afterwards, it
            // would equal the new value and the event would never fire. Both the old and the new
            // settings must contain SendNIPDocumentToKSeF, since its Value is read directly.
            var initialSendNipDocumentToKsefSetting = SendNipDocumentToKsef.Value;
            DeviceSettings = settings;
            // For example, old true and new false raises the event with false, while true and true
            // raises nothing.
            NotifyIfChanged(
                previousValue: initialSendNipDocumentToKsefSetting,
                currentValue: SendNipDocumentToKsef.Value,
                handler: SendNipDocumentToKsefChanged);

            _log.FinishMethod();
        }

        /// <summary>
        /// Invokes the handler only on a real change, passing this instance as the sender and the
        /// new value as the argument.
        /// </summary>
        private void NotifyIfChanged(bool previousValue, bool currentValue, EventHandler<bool> handler)
        {
            _log.StartMethod($"previousValue is {previousValue}. currentValue is {currentValue}. handler {handler?.Method?.Name}");

            if (previousValue != currentValue)
            {
                _log.DebugInfo("Value changed, invoking handler");
                handler?.Invoke(this, currentValue);
            }

            _log.FinishMethod();
        }

        public void UpdateDeviceId(Guid newDeviceId)
        {
            _log.StartMethod("newDeviceId is", newDeviceId);
            DeviceId = newDeviceId;
            _log.FinishMethod();
        }

        /// <summary>
        /// Returns a new CashRegisterSettings on each call, but its Settings list holds the static
        /// field instances themselves, so those objects are shared by every result.
        /// </summary>
        public CashRegisterSettings GetDefaultDeviceSettings()
        {
            const int charsPerLine = 42;
            const int spinboxMaxWidth = 100;
            const int spinboxMinWidth = 10;
            
            // The factory code and description both come from CashRegisterName, and Settings is
            // every public static DeviceSetting field, in the order reflection returns them.
            var newSettings = new CashRegisterSettings
            {
                FactoryCode = CashRegisterName,
                Description = CashRegisterName,
                Settings = typeof(PluginCashRegisterSettings)
                    .GetFields(BindingFlags.Static | BindingFlags.Public)
                    .Select(info => (DeviceSetting)info.GetValue(null))
                    .ToList()
            };

            // Defaults to 42 characters per line, within the 10 to 100 spin range.
            newSettings.Font0Width = new DeviceNumberSetting
            {
                Name = "Font0Width",
                Value = charsPerLine,
                Label = "Characters per line",
                MaxValue = spinboxMaxWidth,
                MinValue = spinboxMinWidth,
                SettingKind = DeviceNumberSettingKind.DropDown
            };

            // Offers a single value, marked as the default and labelled with the NoFfd resource.
            newSettings.OfdProtocolVersion = new DeviceCustomEnumSetting
            {
                Name = "OfdProtocolVersion",
                Label = "FFD Version",
                Values = new List<DeviceCustomEnumSettingValue>(1)
                {
                    new DeviceCustomEnumSettingValue
                    {
                        Name = "",
                        IsDefault = true,
                        Label = PluginResources.NoFfd,
                    }
                }
            };
            
            newSettings.FiscalRegisterPaymentTypes = GetPaymentTypes();
            newSettings.FiscalRegisterTaxItems = GetTaxes();

            return newSettings;
        }
        
        /// <summary>
        /// Each property returns null when the current settings lack the named entry, and throws
        /// InvalidCastException when the entry has a different setting type.
        /// </summary>
        public DeviceCustomEnumSetting ConnectionInterface => GetSetting<DeviceCustomEnumSetting>("ConnectionInterface");

        public DeviceBooleanSetting InvoiceModeEnabled =>
            GetSetting<DeviceBooleanSetting>("InvoiceModeEnabled");
        
        /// <summary>
        /// The lookup key's casing, "SendNIPDocumentToKSeF", differs from the property name and has
        /// to match the static field's Name exactly.
        /// </summary>
        public DeviceBooleanSetting SendNipDocumentToKsef =>
            GetSetting<DeviceBooleanSetting>("SendNIPDocumentToKSeF");
        
        public DeviceBooleanSetting PrintCashierName =>
            GetSetting<DeviceBooleanSetting>("PrintCashierName");

        public DeviceStringSetting NovitusCOMPort => GetSetting<DeviceStringSetting>("NovitusCOMPort");

        public DeviceNumberSetting NovitusCOMBaudRate => GetSetting<DeviceNumberSetting>("NovitusCOMBaudRate");

        public DeviceStringSetting HostAddress => GetSetting<DeviceStringSetting>("HostAddress");
        
        public DeviceNumberSetting HostPort => GetSetting<DeviceNumberSetting>("HostPort");

        public DeviceBooleanSetting ShowContainerMessage => GetSetting<DeviceBooleanSetting>("ShowContainerMessage");
        public DeviceNumberSetting NovitusCommandTimeout => GetSetting<DeviceNumberSetting>("NovitusCommandTimeout");
        public DeviceBooleanSetting DebugModeSetting => GetSetting<DeviceBooleanSetting>("DebugModeSetting");
        
        public DeviceNumberSetting InvoicePaymentDueDate => GetSetting<DeviceNumberSetting>("InvoicePaymentDueDate");
        public DeviceCustomEnumSetting PaymentTypeWithDueDateSetting => GetSetting<DeviceCustomEnumSetting>("PaymentTypeWithDueDateSetting");
        
        public DeviceNumberSetting InvoiceCopiesCounts => GetSetting<DeviceNumberSetting>("InvoiceCopiesCounts");
        
        /// <summary>
        /// Produces one payment type per RegisterPaymentType name, each with a localized display
        /// name where the resources have one.
        /// </summary>
        private List<FiscalRegisterPaymentType> GetPaymentTypes()
        {
            var paymentTypes = new List<FiscalRegisterPaymentType>();
            foreach (var registerPaymentType in Enum.GetNames(typeof(RegisterPaymentType)))
            {
                // Parsing cannot fail here, because each name comes from Enum.GetNames of the same
                // enum.
                Enum.TryParse(registerPaymentType, out RegisterPaymentType registerPaymentTypeValue);
                // The resource key is the enum member name, resolved for the current UI culture;
                // if the lookup returns null or empty, the member name is used as the display
                // name.
                var displayName = PluginResources.ResourceManager.GetString(registerPaymentTypeValue.ToString(), 
                    CultureInfo.CurrentUICulture);
                if (string.IsNullOrEmpty(displayName))
                {
                    displayName = registerPaymentTypeValue.ToString();
                }

                // Id is the numeric enum value as text, so a member with value 2 gets Id "2"
                // whatever its display name.
                paymentTypes.Add(new FiscalRegisterPaymentType
                {
                    Id = ((int) registerPaymentTypeValue).ToString(),
                    Name = displayName
                });
            }
            
            return paymentTypes;   
        }

        private List<FiscalRegisterTaxItem> GetTaxes()
        {
            // Five tax items, A to E, carrying rates of 23, 8, 5, 0 and 13 percent, with labels
            // that repeat the letter and the rate.
            return new List<FiscalRegisterTaxItem>(5)
            {
                new ("A", true, false, 23, "A 23%"),
                new ("B", true, false, 8, "B 8%"),
                new ("C", true, false, 5, "C 5%"),
                new ("D", true, false, 0, "D 0%"),
                new ("E", true, false, 13, "E 13%"),
            };
        }

        /// <summary>
        /// Turns each host payment type into a list entry whose Name and Label are both the payment
        /// type's Name, with none marked as default; a null entry still adds an item, with a null
        /// Name and Label.
        /// </summary>
        private static List<DeviceCustomEnumSettingValue> GetListDeviceCustomEnumSettingValue()
        {
            var backPaymentTypesSettingValueList = new List<DeviceCustomEnumSettingValue>();
            var brarovoPaymentTypeList = PluginContext.Operations.GetPaymentTypes();

            foreach (var brarovoPaymentType in brarovoPaymentTypeList)
            {
                var deviceCustomEnumSettingValue = new DeviceCustomEnumSettingValue
                {
                    Name = brarovoPaymentType?.Name,
                    IsDefault = false,
                    Label = brarovoPaymentType?.Name
                };
                
                backPaymentTypesSettingValueList.Add(deviceCustomEnumSettingValue);
            }
            
            return backPaymentTypesSettingValueList;
        }

        /// <summary>
        /// Matches on exact, case-sensitive Name and returns the first match, so if a name appears
        /// twice, the later entries are ignored.
        /// </summary>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            return (T) DeviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
        }
    }
}
