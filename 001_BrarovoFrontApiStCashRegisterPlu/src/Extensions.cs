using Newtonsoft.Json;
using Brarovo.Front.Api;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.StCashRegisterPlugin
{
    /// <summary>
    /// Расширения (Extensions)
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Computed once from the local clock when the class is first used. A process started
        /// before the cutoff keeps false until restarted.
        /// </summary>
        public static bool EnableNewTaxes2026 = (DateTime.Now >= new DateTime(2026, 1, 1, 0, 0, 0)); // включить новые типы ставок вначале 2026

        /// <summary>
        /// Получить значение из атрибута EnumMember
        /// </summary>
        public static string GetEnumMemberValue(this Enum enumValue)
        {
            if (enumValue == null)
                return null;

            Type type = enumValue.GetType();
            // GetName returns null for values that match no single member, such as undefined
            // numbers or combined flags. Those fall back to ToString.
            string name = Enum.GetName(type, enumValue);

            if (name == null)
                return enumValue.ToString();

            FieldInfo field = type.GetField(name);
            if (field == null)
                return enumValue.ToString();

            var attr = field.GetCustomAttribute<System.Runtime.Serialization.EnumMemberAttribute>();

            // Если атрибут найден — возвращаем Value, иначе имя перечисления
            return attr?.Value ?? enumValue.ToString();
        }

        /// <summary>
        /// Обрезать строку до указанной длины
        /// </summary>
        /// <param name="input"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string TrimLen(this string input, int length)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            // Null and empty input pass through unchanged. A negative length throws from
            // Substring.
            return (input.Length > length) ? input.Substring(0, length) : input;
        }

        /// <summary>
        /// Преобразовать данные из байтового массива, начиная с указанного смещения, в дату и время
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static DateTime ParseDateTime(byte[] data, int offset)
        {
            // Пример данных: { 14, 12, 22 = 2022, 16, 32 } => DD.MM.YYYY HH:mm
            byte day = data[offset];
            byte month = data[offset + 1];
            // The year byte counts years from 2000, so 0..255 covers 2000..2255. The array needs
            // five bytes from offset, otherwise indexing throws.
            int year = data[offset + 2] + 2000;
            byte hour = data[offset + 3];
            byte minute = data[offset + 4];

            // Проверка диапазонов
            try
            {
                // Seconds are always 0. Invalid fields such as month 13 or 30 February are
                // rethrown with the raw values in the message.
                return new DateTime(year, month, day, hour, minute, 0);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new ArgumentException($"Invalid date at offset {offset}: {day}-{month}-{year} {hour}:{minute}");
            }
        }

        /// <summary>
        /// Преобразовать данные из байтового массива, начиная с указанного смещения, в дату
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static DateTime ParseDate(byte[] data, int offset)
        {
            // Пример данных: { 14, 12, 22 = 2022 } => DD.MM.YYYY
            byte day = data[offset];
            byte month = data[offset + 1];
            // Needs three bytes from offset, and the year byte counts from 2000 as in
            // ParseDateTime.
            int year = data[offset + 2] + 2000;

            // Проверка диапазонов
            try
            {
                return new DateTime(year, month, day);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new ArgumentException($"Invalid date at offset {offset}: {day}-{month}-{year}");
            }
        }

        /// <summary>
        /// Преобразовать данные из байтового массива, начиная с указанного смещения, в время
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static TimeSpan ParseTime(byte[] data, int offset)
        {
            // Пример данных: { 16, 32, 00 } => HH:mm:ss
            int hour = data[offset];
            // Three bytes are read: hours, minutes and seconds.
            int minute = data[offset + 1];
            int seconds = data[offset + 2];

            // Проверка диапазонов
            try
            {
                // TimeSpan carries overflowing fields into larger units, so {25, 70, 0} becomes
                // 1.02:10:00.
                return new TimeSpan(hour, minute, seconds);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new ArgumentException($"Invalid time at offset {offset}: {hour}:{minute}:{seconds}");
            }
        }

        /// <summary>
        /// Преобразовать данные из байтового массива, начиная с указанного смещения, в в unsigned short
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static ushort ConvertToUshort(byte[] data, int offset)
        {
            // Порядок МЛАДШИЙ=>СТАРШИЙ
            return ((ushort)(data[offset] | (data[offset + 1] << 8)));
        }

        public static ushort ConvertToUshort(byte[] data) => ConvertToUshort(data, 0);

        /// <summary>
        /// Кодировка используемая ФР
        /// </summary>
        public static readonly Encoding DeviceEncoding = Encoding.GetEncoding("windows-1251");

        /// <summary>
        /// Метод конвертирует строку из UTF-8 в CP1251
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] ConvertToCp1251(this string input)
        {
            // The string is UTF-16 in memory, so the result equals DeviceEncoding.GetBytes(input).
            // Characters missing from windows-1251 become '?'. Null input throws.
            var utf8 = Encoding.UTF8.GetBytes(input);
            return Encoding.Convert(Encoding.UTF8, DeviceEncoding, utf8);
        }

        /// <summary>
        /// Глубокое копирование объектов
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static T Clone<T>(T source)
        {
            // Если T - тип, не поддерживающий сериализацию, выбрасываем соответствующее исключение    
            if (!typeof(T).IsSerializable)
            {
                // The type check comes before the null check, so a null of a non-serializable type
                // still throws.
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Null означает null, поэтому не о чём беспокоиться  
            // ответ - оба равны по умолчанию для ссылочных типов  
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            // PreserveObjectReferences keeps shared references and cycles in the copy instead of
            // duplicating or failing on them.
            var serializer = new DataContractSerializer(typeof(T), new DataContractSerializerSettings { PreserveObjectReferences = true });
            Stream stream = new MemoryStream();
            using (stream)
            {
                serializer.WriteObject(stream, source);
                // Rewind before reading back, or ReadObject would start at the end of the written
                // data.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Cycles are skipped rather than throwing, so logging an object graph does not fail.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        /// <summary>
        /// Отладка
        /// </summary>
        /// <param name="log"></param>
        /// <param name="data"></param>
        /// <param name="debug"></param>
        /// <param name="className"></param>
        /// <param name="lineNumber"></param>
        /// <param name="filename"></param>
        public static void Debug(this ILog log, object data, bool debug, [CallerMemberName] string className = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            // The flag is checked before serializing, so disabled debugging does no JSON work.
            if (!debug) return;

            var dataJson = JsonConvert.SerializeObject(data, JsonSerializerSettings);
            // className receives the calling member's name through CallerMemberName.
            Debug(log, $"{className} (file:{Path.GetFileName(filename)} , line {lineNumber}) ::\n{dataJson}", debug);
        }

        /// <summary>
        /// Отладка
        /// </summary>
        /// <param name="log"></param>
        /// <param name="text"></param>
        /// <param name="debug"></param>
        public static void Debug(this ILog log, string text, bool debug)
        {
            if (!debug) return;

            log.Info($"(DEBUG) {text}");
        }

        /// <summary>
        /// Подробный лог данных объекта в формате JSON
        /// </summary>
        /// <param name="log"></param>
        /// <param name="obj"></param>
        public static void DebugJson(this ILog log, object obj)
        {
            var dataJson = JsonConvert.SerializeObject(obj, JsonSerializerSettings);
            log.Info($"(DEBUG) {dataJson}");
        }

        /// <summary>
        /// Сериализация объекта в XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToXml<T>(this T value) 
        {
            // Null gives an empty string rather than serializer output.
            if (value == null) return string.Empty;
            try 
            {
                // When writing to a StringWriter, the Encoding setting does not change the text
                // produced.
                var settings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Encoding = Encoding.UTF8,
                    Indent = false              // форматирование (в одну строку без переносов)
                };

                StringWriter textWriter = new StringWriter();
                var serializer = new XmlSerializer(typeof(T));

                using (var xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    serializer.Serialize(xmlWriter, value);
                    return textWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                // The original error is kept as InnerException.
                throw new Exception("An error occurred", ex);
            }
        }
    }
}
