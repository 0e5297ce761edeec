/*
 * Describes one cash register type to the device layer. It offers a fixed factory code and display
 * name, a default settings object built once in the constructor, and a Create method that pairs a
 * device id with the chosen settings in a new SolrerexCashRegister. The default Settings list is
 * gathered by reflection from the public static fields of SolrerexCashRegisterSettings, and that
 * class later reads the entries back by Name, so the two files must agree on every Name string.
 * Beside that list the defaults carry a free-input line width, a single protocol version choice,
 * one payment type and the tax items taken from PluginHelpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.BrariTec
{
    internal sealed class SolrerexCashRegisterFactory : ICashRegisterFactory
    {
        private const string CashRegisterName = "ККТ SOLREREX";

        /// <summary>
        /// Returned unchanged by FactoryCode and also written into the default settings, so both
        /// carry the same string.
        /// </summary>
        private const string PluginFactoryCode = "{3aa23fa1-2d74-4c9c-8159-67de46e67af2}";

        public SolrerexCashRegisterFactory()
        {
            // Built once per factory instance and then only read. InitDefaultDeviceSettings reads
            // Description, which returns a constant, so it already has a value when the
            // constructor runs.
            DefaultDeviceSettings = InitDefaultDeviceSettings();
        }

        public string FactoryCode
        {
            get { return PluginFactoryCode; }
        }

        public string Description
        {
            get { return CashRegisterName; }
        }

        public string CodeName
        {
            get { return CashRegisterName; }
        }

        public DeviceSettings DefaultDeviceSettings { get; }

        private CashRegisterSettings InitDefaultDeviceSettings()
        {
            // 64 is both the default and the maximum of the Font0Width number setting below. This
            // number setting has the same Name as the enum entry DefaultFont0Width, which also
            // lands in Settings.
            const int MAX_NTEXT_LENGTH = 64;
            // Lower bound for that width, so at least one character per line.
            const int MIN_COLUMN_SIZE = 1;

            // Settings holds the same objects as the public static fields of
            // SolrerexCashRegisterSettings. The order that GetFields returns is not guaranteed, so
            // nothing may rely on list position.
            var defaultSettings = new CashRegisterSettings
            {
                FactoryCode = PluginFactoryCode,
                Description = Description,
                Settings =
                    typeof (SolrerexCashRegisterSettings).GetFields(BindingFlags.Public | BindingFlags.Static).Select(
                        info => (DeviceSetting) info.GetValue(null)).ToList(),
                Font0Width = new DeviceNumberSetting
                {
                    Name = "Font0Width",
                    Value = MAX_NTEXT_LENGTH,
                    Label = "Символов в строке",
                    MaxValue = MAX_NTEXT_LENGTH,
                    MinValue = MIN_COLUMN_SIZE,
                    SettingKind = DeviceNumberSettingKind.FreeInput
                },
                OfdProtocolVersion = new DeviceCustomEnumSetting
                {
                    Name = "OfdProtocolVersion",
                    Label = "Версия ФФД",
                    Values = new List<DeviceCustomEnumSettingValue>
                    {
                        new DeviceCustomEnumSettingValue
                        {
                            // The only choice listed, which makes it the default as well.
                            Name = "1.2",
                            IsDefault = true,
                            Label = "1.2"
                        }
                    },
                },
                FiscalRegisterPaymentTypes = new List<FiscalRegisterPaymentType>
                {
                    new FiscalRegisterPaymentType
                    {
                        // The single payment type in the defaults; any other payment type must
                        // come from settings supplied later.
                        Id = "1",
                        Name = "Карты"
                    }
                },
                FiscalRegisterTaxItems = PluginHelpers.Taxes
            };

            return defaultSettings;
        }

        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            // A null settings object is rejected here, while deviceId is passed on unchecked.
            if (settings == null) throw new ArgumentNullException("settings");
            // Each call builds a new register, and nothing is cached between calls.
            return new SolrerexCashRegister(deviceId, settings);
        }
    }
}
