/*
 * Declares the Solrerex register's default device settings as public static fields and gives
 * typed, by-name access to a CashRegisterSettings list at run time. The factory copies every
 * public static field of this class into CashRegisterSettings.Settings by reflection, so any new
 * public static field becomes a setting and must be a DeviceSetting or the factory's cast fails.
 * The instance side wraps one CashRegisterSettings given to the constructor. Each property passes
 * a fixed Name to GetSetting, which scans Settings and casts the match. Lookups go by Name alone,
 * so a field's Name and its getter's string must stay identical.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Settings;

namespace Brarovo.Front.Api.BrariTec
{
    /// <summary>
    /// The static fields are shared by every instance and by every defaults list the factory
    /// builds. Instance members read only the CashRegisterSettings passed in.
    /// </summary>
    public class SolrerexCashRegisterSettings : DeviceSetting
    {
        /// <summary>
        /// Default device preferences
        /// </summary>
        private readonly CashRegisterSettings _deviceSettings;

        /// <summary>
        /// RS/LANLOCAL/LAN
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultConnectionType = new DeviceCustomEnumSetting
        {
            Name = "ConnectionType",
            Label = null,
            IsList = false,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("LAN", "LAN") {IsDefault = true},
                new DeviceCustomEnumSettingValue("LANLOCAL", "SolrerexPOS"),
                new DeviceCustomEnumSettingValue("RSUSB", "RS/USB")
            }
        };

        /// <summary>
        /// Адрес устройство или порт для RS
        /// </summary>
        public static readonly DeviceStringSetting DefaultAddress = new DeviceStringSetting
        {
            Name = "Address",
            Label = "LAN-адрес или RS-порт",
            Value = "",
            MaxLength = 15
        };

        /// <summary>
        /// Порт для LAN
        /// </summary>
        public static readonly DeviceNumberSetting DefaultLanPort = new DeviceNumberSetting
        {
            Name = "LanPort",
            Label = "LAN-порт",
            MinValue = 1,
            MaxValue = 65535,
            Value = 8200,
            SettingKind = DeviceNumberSettingKind.FreeInput
        };

        /// <summary>
        /// Скорость com-порта
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultRsPortSpeed = new DeviceCustomEnumSetting
        {
            Name = "RsPortSpeed",
            Label = "Скорость RS/USB порта",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("9600", "9600"),
                new DeviceCustomEnumSettingValue("14400", "14400"),
                new DeviceCustomEnumSettingValue("19200", "19200"),
                new DeviceCustomEnumSettingValue("38400", "38400"),
                new DeviceCustomEnumSettingValue("57600", "57600"),
                new DeviceCustomEnumSettingValue("115200", "115200") {IsDefault = true},
                new DeviceCustomEnumSettingValue("230400", "230400"),
                new DeviceCustomEnumSettingValue("460800", "460800"),
                new DeviceCustomEnumSettingValue("921600", "921600"),
                new DeviceCustomEnumSettingValue("1382400", "1382400")
            }
        };

        /// <summary>
        /// Печать дополнительно информациии о скидки/надбавке в чеке
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultPrintAdditionalText = new DeviceBooleanSetting
        {
            Name = "PrintAdditionalText",
            Label = "Печать скидок/надбавок",
            Value = true
        };

        /// <summary>
        /// Blank lines printed before the receipt content. The user enters a number from 0 to 255,
        /// and the default is 1.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultHeaderBlank = new DeviceNumberSetting
        {
            Name= "HeaderBlank",
            Label= "Отступ от начала чека (в строках)",
            MinValue= 0,
            MaxValue= 255,
            Value= 1,
            SettingKind = DeviceNumberSettingKind.FreeInput
        };

        /// <summary>
        /// Counterpart of HeaderBlank for the end of the receipt, with the same 0 to 255 range and
        /// the same default of 1.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultFooterBlank = new DeviceNumberSetting
        {
            Name = "FooterBlank",
            Label = "Отступ до конца чека (в строках)",
            MinValue= 0,
            MaxValue= 255,
            Value = 1,
            SettingKind = DeviceNumberSettingKind.FreeInput
        };

        /// <summary>
        /// Fonts 0, 1 and 2 each get five entries: inversion, width, height, type and underline,
        /// each with its own Name. Inversion is off by default for all three fonts.
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultFont0Inversion = new DeviceBooleanSetting
        {
            Name = "Font0Inversion",
            Label = "Шрифт 0(<f0>), инверсия",
            Value = false
        };

        /// <summary>
        /// Width codes run from 0 to 8 and are stored as strings. Font 0 starts at 0, the smallest,
        /// while fonts 1 and 2 start at 2.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont0Width = new DeviceCustomEnumSetting
        {
            Name = "Font0Width",
            Label = "Шрифт 0(<f0>), ширина",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "0 (мин.)") {IsDefault = true},
                new DeviceCustomEnumSettingValue("1", "1"),
                new DeviceCustomEnumSettingValue("2", "2"),
                new DeviceCustomEnumSettingValue("3", "3"),
                new DeviceCustomEnumSettingValue("4", "4"),
                new DeviceCustomEnumSettingValue("5", "5"),
                new DeviceCustomEnumSettingValue("6", "6"),
                new DeviceCustomEnumSettingValue("7", "7"),
                new DeviceCustomEnumSettingValue("8", "8 (макс.)") 
            }
        };

        /// <summary>
        /// Height uses the same 0 to 8 codes as width and, for font 0, the same default of 0.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont0Height = new DeviceCustomEnumSetting
        {
            Name = "Font0Height",
            Label = "Шрифт 0(<f0>), высота",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "0 (мин.)") {IsDefault = true},
                new DeviceCustomEnumSettingValue("1", "1"),
                new DeviceCustomEnumSettingValue("2", "2"),
                new DeviceCustomEnumSettingValue("3", "3"),
                new DeviceCustomEnumSettingValue("4", "4"),
                new DeviceCustomEnumSettingValue("5", "5"),
                new DeviceCustomEnumSettingValue("6", "6"),
                new DeviceCustomEnumSettingValue("7", "7"),
                new DeviceCustomEnumSettingValue("8", "8 (макс.)")
            }
        };

        /// <summary>
        /// Code 0 is labelled as the device default, 1 as font A (standard) and 2 as font B
        /// (compact). Fonts 0 and 1 default to 2, font 2 to 1.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont0Type = new DeviceCustomEnumSetting
        {
            Name = "Font0Type",
            Label = "Шрифт 0(<f0>), тип",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "по-умолчанию"),
                new DeviceCustomEnumSettingValue("1", "А (стандартный)"),
                new DeviceCustomEnumSettingValue("2", "Б (компактный)") {IsDefault = true}
            }
        };

        /// <summary>
        /// Code 0 means no underline, 1 underlines only the printed text and 2 underlines the whole
        /// line from margin to margin. All three fonts default to 0.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont0Underline = new DeviceCustomEnumSetting
        {
            Name = "Font0Underline",
            Label = "Шрифт 0(<f0>), подчеркивание",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "нет") {IsDefault = true},
                new DeviceCustomEnumSettingValue("1", "подчеркнут только печатаемый текст"),
                new DeviceCustomEnumSettingValue("2", "подчеркивание всей строки от левого поля до правого")
            }
        };

        /// <summary>
        /// Font 1 repeats the font 0 set under its own Names.
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultFont1Inversion = new DeviceBooleanSetting
        {
            Name = "Font1Inversion",
            Label = "Шрифт 1(<f1>), инверсия",
            Value = false
        };

        /// <summary>
        /// Unlike font 0, the default width code here is 2 rather than 0.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont1Width = new DeviceCustomEnumSetting
        {
            Name = "Font1Width",
            Label = "Шрифт 1(<f1>), ширина",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "0 (мин.)"),
                new DeviceCustomEnumSettingValue("1", "1"),
                new DeviceCustomEnumSettingValue("2", "2") {IsDefault = true},
                new DeviceCustomEnumSettingValue("3", "3"),
                new DeviceCustomEnumSettingValue("4", "4"),
                new DeviceCustomEnumSettingValue("5", "5"),
                new DeviceCustomEnumSettingValue("6", "6"),
                new DeviceCustomEnumSettingValue("7", "7"),
                new DeviceCustomEnumSettingValue("8", "8 (макс.)")
            }
        };

        /// <summary>
        /// Default height code 2, matching the font 1 width default.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont1Height = new DeviceCustomEnumSetting
        {
            Name = "Font1Height",
            Label = "Шрифт 1(<f1>), высота",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "0 (мин.)"),
                new DeviceCustomEnumSettingValue("1", "1"),
                new DeviceCustomEnumSettingValue("2", "2") {IsDefault = true},
                new DeviceCustomEnumSettingValue("3", "3"),
                new DeviceCustomEnumSettingValue("4", "4"),
                new DeviceCustomEnumSettingValue("5", "5"),
                new DeviceCustomEnumSettingValue("6", "6"),
                new DeviceCustomEnumSettingValue("7", "7"),
                new DeviceCustomEnumSettingValue("8", "8 (макс.)")
            }
        };

        /// <summary>
        /// Same default as font 0, code 2 (compact).
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont1Type = new DeviceCustomEnumSetting
        {
            Name = "Font1Type",
            Label = "Шрифт 1(<f1>), тип",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "по-умолчанию"),
                new DeviceCustomEnumSettingValue("1", "А (стандартный)"),
                new DeviceCustomEnumSettingValue("2", "Б (компактный)") {IsDefault = true}
            }
        };

        /// <summary>
        /// Same codes and default as the font 0 underline.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont1Underline = new DeviceCustomEnumSetting
        {
            Name = "Font1Underline",
            Label = "Шрифт 1(<f1>), подчеркивание",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "нет") {IsDefault = true},
                new DeviceCustomEnumSettingValue("1", "подчеркнут только печатаемый текст"),
                new DeviceCustomEnumSettingValue("2", "подчеркивание всей строки от левого поля до правого")
            }
        };

        /// <summary>
        /// Font 2 matches font 1 in width, height, underline and inversion defaults.
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultFont2Inversion = new DeviceBooleanSetting
        {
            Name = "Font2Inversion",
            Label = "Шрифт 2(<f2>), инверсия",
            Value = false
        };

        public static readonly DeviceCustomEnumSetting DefaultFont2Width = new DeviceCustomEnumSetting
        {
            Name = "Font2Width",
            Label = "Шрифт 2(<f2>), ширина",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "0 (мин.)"),
                new DeviceCustomEnumSettingValue("1", "1"),
                new DeviceCustomEnumSettingValue("2", "2") {IsDefault = true},
                new DeviceCustomEnumSettingValue("3", "3"),
                new DeviceCustomEnumSettingValue("4", "4"),
                new DeviceCustomEnumSettingValue("5", "5"),
                new DeviceCustomEnumSettingValue("6", "6"),
                new DeviceCustomEnumSettingValue("7", "7"),
                new DeviceCustomEnumSettingValue("8", "8 (макс.)")
            }
        };

        public static readonly DeviceCustomEnumSetting DefaultFont2Height = new DeviceCustomEnumSetting
        {
            Name = "Font2Height",
            Label = "Шрифт 2(<f2>), высота",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "0 (мин.)"),
                new DeviceCustomEnumSettingValue("1", "1"),
                new DeviceCustomEnumSettingValue("2", "2") {IsDefault = true},
                new DeviceCustomEnumSettingValue("3", "3"),
                new DeviceCustomEnumSettingValue("4", "4"),
                new DeviceCustomEnumSettingValue("5", "5"),
                new DeviceCustomEnumSettingValue("6", "6"),
                new DeviceCustomEnumSettingValue("7", "7"),
                new DeviceCustomEnumSettingValue("8", "8 (макс.)")
            }
        };

        /// <summary>
        /// The one font whose type defaults to code 1 (standard) instead of 2.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont2Type = new DeviceCustomEnumSetting
        {
            Name = "Font2Type",
            Label = "Шрифт 2(<f2>), тип",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "по-умолчанию"),
                new DeviceCustomEnumSettingValue("1", "А (стандартный)") {IsDefault = true},
                new DeviceCustomEnumSettingValue("2", "Б (компактный)")
            }
        };

        /// <summary>
        /// Last of the font entries. Like the others, it reaches Settings only because it is public
        /// and static.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultFont2Underline = new DeviceCustomEnumSetting
        {
            Name = "Font2Underline",
            Label = "Шрифт 2(<f2>), подчеркивание",
            IsList = true,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue("0", "нет") {IsDefault = true},
                new DeviceCustomEnumSettingValue("1", "подчеркнут только печатаемый текст"),
                new DeviceCustomEnumSettingValue("2", "подчеркивание всей строки от левого поля до правого")
            }
        };

        /// <summary>
        /// The EnablePrinterTrace getter finds this entry only through the Name string, so
        /// renaming the field changes nothing and changing Name breaks the getter.
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultEnablePrinterTrace = new DeviceBooleanSetting
        {
            Name = "EnablePrinterTrace",
            Value = true,
            Label = "Включить трассирование принтера"
        };


        /// <summary>
        /// settings is stored as given. If it is null, the first property read throws a
        /// NullReferenceException inside GetSetting.
        /// </summary>
        public SolrerexCashRegisterSettings(CashRegisterSettings settings)
        {
            _deviceSettings = settings;
        }

        /// <summary>
        /// Returns the first entry in Settings whose Name equals name exactly (an ordinal,
        /// case-sensitive match), or null when none matches; with duplicate Names the earlier entry
        /// wins. An entry with the right Name but another type makes the cast throw
        /// InvalidCastException, and a null Settings list makes FirstOrDefault throw
        /// ArgumentNullException. Example: GetSetting&lt;DeviceNumberSetting&gt;("Font0Width")
        /// throws when Settings came from the factory, because the entry found there is the enum
        /// DefaultFont0Width.
        /// </summary>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            // Используется Settings вместо FiscalRegisterSettings потому что FiscalRegisterSettings == null, когда
            // плагин задействован только лишь для печати документов, т.к. FiscalRegisterSetting используется 
            // только для настроек ФР.
            return (T) _deviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
        }

        /// <summary>
        /// Stored codes are LAN, LANLOCAL and RSUSB. LANLOCAL is shown as SolrerexPOS and RSUSB as
        /// RS/USB, so checks must compare against the code, not the label. LAN is the default.
        /// </summary>
        public DeviceCustomEnumSetting ConnectionType
        {
            // When Settings came from the factory defaults, this returns the DefaultConnectionType
            // object itself. Any change made through it therefore also changes the static default
            // seen by every other list.
            get { return GetSetting<DeviceCustomEnumSetting>("ConnectionType"); }
        }

        public DeviceStringSetting Address
        {
            // Holds either a LAN address or an RS port, so its meaning depends on the
            // ConnectionType code. The default allows at most 15 characters, enough for a dotted
            // address such as 192.168.100.200.
            get { return GetSetting<DeviceStringSetting>("Address"); }
        }

        public DeviceNumberSetting LanPort
        {
            // The default entry limits the port to 1 through 65535 and starts at 8200.
            get { return GetSetting<DeviceNumberSetting>("LanPort"); }
        }

        public DeviceCustomEnumSetting RsPortSpeed
        {
            // Codes equal labels, so the selected code is the baud rate as text, 115200 by default
            // out of ten choices.
            get { return GetSetting<DeviceCustomEnumSetting>("RsPortSpeed"); }
        }

        public DeviceBooleanSetting PrintAdditionalText
        {
            // Null if Settings lacks the entry. The static default is true.
            get { return GetSetting<DeviceBooleanSetting>("PrintAdditionalText"); }
        }

        public DeviceNumberSetting HeaderBlank
        {
            // A line count, 0 to 255 in the default entry.
            get { return GetSetting<DeviceNumberSetting>("HeaderBlank"); }
        }

        public DeviceNumberSetting FooterBlank
        {
            // Same lookup and range as HeaderBlank, for the space after the receipt.
            get { return GetSetting<DeviceNumberSetting>("FooterBlank"); }
        }

        public DeviceBooleanSetting Font0Inversion
        {
            get { return GetSetting<DeviceBooleanSetting>("Font0Inversion"); }
        }

        public DeviceCustomEnumSetting Font0Width
        {
            // Returns the enum width code 0 to 8 from Settings. It does not return the
            // 64-character number setting held in CashRegisterSettings.Font0Width, even though
            // both use the Name Font0Width.
            get { return GetSetting<DeviceCustomEnumSetting>("Font0Width"); }
        }

        public DeviceCustomEnumSetting Font0Height
        {
            // Enum height code 0 to 8, defaulting to 0 for this font.
            get { return GetSetting<DeviceCustomEnumSetting>("Font0Height"); }
        }

        public DeviceCustomEnumSetting Font0Type
        {
            // The selected code is "0", "1" or "2", not the label text.
            get { return GetSetting<DeviceCustomEnumSetting>("Font0Type"); }
        }

        public DeviceCustomEnumSetting Font0Underline
        {
            // Underline code "0", "1" or "2".
            get { return GetSetting<DeviceCustomEnumSetting>("Font0Underline"); }
        }

        public DeviceBooleanSetting Font1Inversion
        {
            // Fonts 1 and 2 follow the same lookup pattern as font 0, each with its own Name
            // prefix.
            get { return GetSetting<DeviceBooleanSetting>("Font1Inversion"); }
        }

        public DeviceCustomEnumSetting Font1Width
        {
            // Defaults to width code 2 when Settings came from the factory.
            get { return GetSetting<DeviceCustomEnumSetting>("Font1Width"); }
        }

        public DeviceCustomEnumSetting Font1Height
        {
            get { return GetSetting<DeviceCustomEnumSetting>("Font1Height"); }
        }

        public DeviceCustomEnumSetting Font1Type
        {
            // Defaults to code 2, compact.
            get { return GetSetting<DeviceCustomEnumSetting>("Font1Type"); }
        }

        public DeviceCustomEnumSetting Font1Underline
        {
            get { return GetSetting<DeviceCustomEnumSetting>("Font1Underline"); }
        }

        public DeviceBooleanSetting Font2Inversion
        {
            get { return GetSetting<DeviceBooleanSetting>("Font2Inversion"); }
        }

        public DeviceCustomEnumSetting Font2Width
        {
            // Defaults to width code 2, as for font 1.
            get { return GetSetting<DeviceCustomEnumSetting>("Font2Width"); }
        }

        public DeviceCustomEnumSetting Font2Height
        {
            get { return GetSetting<DeviceCustomEnumSetting>("Font2Height"); }
        }

        public DeviceCustomEnumSetting Font2Type
        {
            // Defaults to code 1, standard, unlike fonts 0 and 1.
            get { return GetSetting<DeviceCustomEnumSetting>("Font2Type"); }
        }

        public DeviceCustomEnumSetting Font2Underline
        {
            get { return GetSetting<DeviceCustomEnumSetting>("Font2Underline"); }
        }

        /// <summary>
        /// Backed by the DefaultEnablePrinterTrace field, whose Name is EnablePrinterTrace.
        /// </summary>
        public DeviceBooleanSetting EnablePrinterTrace
        {
            // Returns null if Settings has no entry of this Name, so the true default applies only
            // when the list includes DefaultEnablePrinterTrace.
            get { return GetSetting<DeviceBooleanSetting>("EnablePrinterTrace"); }
        }
    }
}
