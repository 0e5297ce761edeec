/*
 * Defines the driver's setting templates and a typed view over a device's saved settings. Each
 * public static readonly field is a default setting with its name, label, range and initial value,
 * and StCashRegisterFactory collects all of them by reflection into the default settings. An
 * instance wraps one CashRegisterSettings. Each property looks up the setting whose Name matches a
 * string literal, so those literals must stay equal to the Name values of the templates.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin
{
    using System.Collections.Generic;
    using System.Linq;

    using Brarovo.Front.Api.Data.Device.Settings;

    /// <summary>
    /// Устройство с поддержкой онлайн-касс ШТРИХ.
    ///
    /// Отличия от описания устройств с поддержкой ШТРИХ ККМ
    /// 1. Номер порта фискального регистратора может принимать значения от 1 до 65535 включительно.
    /// </summary>
    public class StCashRegisterSettings
    {
        /// <summary>
        /// Read on every property access rather than cached, so later changes to its Settings list
        /// show through the properties.
        /// </summary>
        private readonly CashRegisterSettings _deviceSettings;

        /// <summary>
        /// LAN is the default connection type, and RS/USB is stored under the name RSUSB. Label is
        /// null here, and IsList is false, unlike RsPortSpeed.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultConnectionType = new()
        {
            Name = "ConnectionType",
            Label = null,
            IsList = false,
            Values = new List<DeviceCustomEnumSettingValue>
                {
                    new("LAN", "LAN") { IsDefault = true },
                    new("RSUSB", "RS/USB"),
                }
        };

        /// <summary>
        /// Starts empty and holds up to 40 characters.
        /// </summary>
        public static readonly DeviceStringSetting DefaultAddress = new()
        {
            Name = "Address",
            Label = "LAN-адрес или RS-порт",
            Value = string.Empty,
            MaxLength = 40
        };

        /// <summary>
        /// Accepts 1 to 65535, matching the port range described above, with 7778 as the default.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultLanPort = new()
        {
            Name = "LanPort",
            Label = "LAN-порт",
            MinValue = 1,
            MaxValue = 65535,
            Value = 7778,
            SettingKind = DeviceNumberSettingKind.Integer
        };

        /// <summary>
        /// Speeds are stored as strings in the value names, with 115200 as the default.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultRsPortSpeed = new()
        {
            Name = "RsPortSpeed",
            Label = "Скорость RS/USB порта",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
                {
                    new("9600", "9600"),
                    new("14400", "14400"),
                    new("19200", "19200"),
                    new("38400", "38400"),
                    new("57600", "57600"),
                    new("115200", "115200") { IsDefault = true },
                    new("230400", "230400"),
                    new("460800", "460800"),
                    new("921600", "921600"),
                    new("1382400", "1382400")
                }
        };

        /// <summary>
        /// Range 0 to 99, default 30.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultKktPassword = new()
        {
            Name = "KktPassword",
            Label = "Пароль ККТ",
            MinValue = 0,
            MaxValue = 99,
            Value = 30,
            SettingKind = DeviceNumberSettingKind.Integer
        };

        /// <summary>
        /// Only 0 or 1 is allowed.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultKktCashDrawerNo = new()
        {
            Name = "KktCashDrawerNo",
            Label = "Номер Д/Я",
            MinValue = 0,
            MaxValue = 1,
            Value = 0,
            SettingKind = DeviceNumberSettingKind.Integer
        };

        /// <summary>
        /// The three font settings share the range 1 to 11 and differ only in name, label and
        /// default: 5, 1 and 2.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultFont0Set = new()
        {
            Name = "Font0Set",
            Label = "Мелкий шрифт (<f0>)",
            MinValue = 1,
            MaxValue = 11,
            Value = 5,
            SettingKind = DeviceNumberSettingKind.Integer
        };

        public static readonly DeviceNumberSetting DefaultFont1Set = new()
        {
            Name = "Font1Set",
            Label = "Средний шрифт (<f1>)",
            MinValue = 1,
            MaxValue = 11,
            Value = 1,
            SettingKind = DeviceNumberSettingKind.Integer
        };

        public static readonly DeviceNumberSetting DefaultFont2Set = new()
        {
            Name = "Font2Set",
            Label = "Крупный шрифт (<f2>)",
            MinValue = 1,
            MaxValue = 11,
            Value = 2,
            SettingKind = DeviceNumberSettingKind.Integer
        };

        /// <summary>
        /// 0 to 255 lines, default 3.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultPaperScroll = new()
        {
            Name = "PaperScroll",
            Label = "Прокрутить бумагу до отрезки на N строк",
            MinValue = 0,
            MaxValue = 255,
            Value = 3,
            SettingKind = DeviceNumberSettingKind.Integer
        };

        /// <summary>
        /// On by default, while DebugMode below is off.
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultKktTrace = new()
        {
            Name = "KktTrace",
            Label = "Трассировка обмена c ККТ",
            Value = true
        };

        public static readonly DeviceBooleanSetting DefaultDebugMode = new()
        {
            Name = "DebugMode",
            Label = "Дополнительные данные в журнал",
            Value = false
        };

        public static readonly DeviceBooleanSetting DefaultLrcCheck = new()
        {
            Name = "LrcCheck",
            Label = "Проверка LRC входящих кадров",
            Value = true
        };

        /// <summary>
        /// Stores the reference without a null check, so a null argument surfaces only on the first
        /// property read, as a NullReferenceException.
        /// </summary>
        public StCashRegisterSettings(CashRegisterSettings settings)
        {
            this._deviceSettings = settings;
        }

        /// <summary>
        /// Returns the first setting whose Name equals name, so with duplicate names the first one
        /// wins. No match yields null, since casting null to T succeeds. A match of another
        /// DeviceSetting type throws InvalidCastException.
        /// </summary>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            return (T)this._deviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
        }

        /// <summary>
        /// This name must equal DefaultConnectionType.Name; a mismatch makes the property return
        /// null rather than fail.
        /// </summary>
        public DeviceCustomEnumSetting ConnectionType
        {
            get { return this.GetSetting<DeviceCustomEnumSetting>("ConnectionType"); }
        }

        public DeviceStringSetting Address
        {
            get { return this.GetSetting<DeviceStringSetting>("Address"); }
        }

        public DeviceNumberSetting LanPort
        {
            get { return this.GetSetting<DeviceNumberSetting>("LanPort"); }
        }

        public DeviceCustomEnumSetting RsPortSpeed
        {
            get { return this.GetSetting<DeviceCustomEnumSetting>("RsPortSpeed"); }
        }

        public DeviceNumberSetting KktPassword
        {
            get { return this.GetSetting<DeviceNumberSetting>("KktPassword"); }
        }

        public DeviceNumberSetting KktCashDrawerNo
        {
            get { return this.GetSetting<DeviceNumberSetting>("KktCashDrawerNo"); }
        }

        public DeviceNumberSetting Font0Set
        {
            get { return this.GetSetting<DeviceNumberSetting>("Font0Set"); }
        }

        public DeviceNumberSetting Font1Set
        {
            get { return this.GetSetting<DeviceNumberSetting>("Font1Set"); }
        }

        public DeviceNumberSetting Font2Set
        {
            get { return this.GetSetting<DeviceNumberSetting>("Font2Set"); }
        }

        public DeviceNumberSetting PaperScroll
        {
            get { return this.GetSetting<DeviceNumberSetting>("PaperScroll"); }
        }

        public DeviceBooleanSetting KktTrace
        {
            get { return this.GetSetting<DeviceBooleanSetting>("KktTrace"); }
        }

        public DeviceBooleanSetting DebugMode
        {
            get { return this.GetSetting<DeviceBooleanSetting>("DebugMode"); }
        }

        /// <summary>
        /// Like every property here, it returns the stored setting object, not a bool; read its
        /// Value for the flag.
        /// </summary>
        public DeviceBooleanSetting LrcCheck
        {
            get { return this.GetSetting<DeviceBooleanSetting>("LrcCheck"); }
        }
    }
}
