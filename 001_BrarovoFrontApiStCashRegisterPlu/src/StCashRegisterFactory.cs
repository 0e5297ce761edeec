/*
 * Registers the driver with the host by reporting a fixed name and identifier. It builds one set
 * of default settings when constructed and creates StCashRegister instances for given settings.
 * The default setting list is gathered by reflection from the public static fields of
 * StCashRegisterSettings, so adding such a field there adds a setting here.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Reflection;

    using Brarovo.Front.Api.Data.Device.Settings;
    using Brarovo.Front.Api.Devices;

    using ShtrihHelper = ShtrikhFactory.ShtrihHelper;

    internal sealed class StCashRegisterFactory : ICashRegisterFactory
    {
        private const string CashRegisterName = "Универсальный драйвер 'ШТРИХ'";

        public string CodeName
        {
            get
            {
                return CashRegisterName;
            }
        }

        public string FactoryCode
        {
            get
            {
                // The same fixed identifier is copied into DefaultDeviceSettings.FactoryCode by
                // InitDefaultDeviceSettings.
                return "e556a3c1-f35f-4b6e-93b1-da8a101e8632";
            }
        }

        public string Description
        {
            get
            {
                return CashRegisterName;
            }
        }

        public DeviceSettings DefaultDeviceSettings { get; }

        public StCashRegisterFactory()
        {
            // Built once per factory instance. InitDefaultDeviceSettings reads FactoryCode and
            // Description, which return constants, so calling it from the constructor sees their
            // final values.
            this.DefaultDeviceSettings = this.InitDefaultDeviceSettings();
        }

        /// <summary>
        /// Each public static field of StCashRegisterSettings is cast to DeviceSetting, so a public
        /// static field of any other type there would throw InvalidCastException. The list holds
        /// those static instances themselves, not copies, so every factory instance's defaults
        /// share them. Font0Width has MinValue and MaxValue both 1, which pins it at 1. Payment
        /// registers get ids "1" to "13", and FFD version 1.2 is marked default.
        /// </summary>
        private CashRegisterSettings InitDefaultDeviceSettings()
        {
            return new CashRegisterSettings
            {
                FactoryCode = this.FactoryCode,
                Description = this.Description,
                Settings = typeof(StCashRegisterSettings).GetFields(BindingFlags.Static | BindingFlags.Public).Select(info => (DeviceSetting)info.GetValue(null)).ToList(),
                Font0Width = new DeviceNumberSetting { Name = "Font0Width", Value = 1, Label = "Символов в строке", MaxValue = 1, MinValue = 1, SettingKind = DeviceNumberSettingKind.Integer },
                FiscalRegisterPaymentTypes = new List<FiscalRegisterPaymentType>
                {
                    new FiscalRegisterPaymentType {Id = "1", Name = "1 - Наличные"},
                    new FiscalRegisterPaymentType {Id = "2", Name = "2 - Безналичные"},
                    new FiscalRegisterPaymentType {Id = "3", Name = "Регистр 3"},
                    new FiscalRegisterPaymentType {Id = "4", Name = "Регистр 4"},
                    new FiscalRegisterPaymentType {Id = "5", Name = "Регистр 5"},
                    new FiscalRegisterPaymentType {Id = "6", Name = "Регистр 6"},
                    new FiscalRegisterPaymentType {Id = "7", Name = "Регистр 7"},
                    new FiscalRegisterPaymentType {Id = "8", Name = "Регистр 8"},
                    new FiscalRegisterPaymentType {Id = "9", Name = "Регистр 9"},
                    new FiscalRegisterPaymentType {Id = "10", Name = "Регистр 10"},
                    new FiscalRegisterPaymentType {Id = "11", Name = "Регистр 11"},
                    new FiscalRegisterPaymentType {Id = "12", Name = "Регистр 12"},
                    new FiscalRegisterPaymentType {Id = "13", Name = "Регистр 13"},
                },
                FiscalRegisterTaxItems = ShtrihHelper.Taxes,
                OfdProtocolVersion = new DeviceCustomEnumSetting
                {
                    Name = "OfdProtocolVersion",
                    Label = "Версия ФФД",
                    Values = new List<DeviceCustomEnumSettingValue>()
                    {
                        new DeviceCustomEnumSettingValue { Name = "1.05", IsDefault = false, Label = "1.05" },
                        new DeviceCustomEnumSettingValue { Name = "1.2", IsDefault = true, Label = "1.2" }
                    }
                }
            };
        }

        /// <summary>
        /// Rejects null settings up front; deviceId is passed through unchecked, so Guid.Empty is
        /// accepted.
        /// </summary>
        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            return new StCashRegister(deviceId, settings);
        }
    }
}
