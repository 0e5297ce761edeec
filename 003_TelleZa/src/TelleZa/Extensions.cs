/*
 * Helpers for the device protocol code: a windows-1251 encoding and a unit table for device text,
 * an enum-attribute lookup, string chunking, XML deserialization that reports unexpected content
 * through the protocol's Notify, and parsing of "a|b" amounts. The three send methods each turn a
 * hex string into bytes, pass them to the Fdo sender for one operator, and return the reply as
 * hex. They report progress through Notify and rethrow failures caught in their try as
 * SolrerexException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TelleZa
{
    public static class Extensions
    {
        /// <summary>
        /// Single-byte code page for all device text; LanSolrerexLowProtocol relies on one byte per
        /// character when writing.
        /// </summary>
        public static readonly Encoding DeviceEncoding = Encoding.GetEncoding("windows-1251");

        /// <summary>
        /// Maps Russian unit abbreviations to numeric codes held as strings; the default comparer
        /// is case-sensitive, so "Кб" and "кб" are different keys.
        /// </summary>
        public static Dictionary<string, string> UnitDict = new Dictionary<string, string>
        {
            {"шт", "0"},
            {"гр", "10"},
            {"кг", "11"},
            {"т", "12"},
            {"см", "20"},
            {"дм", "21"},
            {"м", "22"},
            {"кв.см", "30"},
            {"кв.дм", "31"},
            {"кв.м", "32"},
            {"мл", "40"},
            {"л", "41"},
            {"куб.м", "42"},
            {"квт.ч", "50"},
            {"гкал", "51"},
            {"сут", "70"},
            {"час", "71"},
            {"мин", "72"},
            {"сек", "73"},
            {"Кб", "80"},
            {"Мб", "81"},
            {"Гб", "82"},
            {"Тб", "83"},
            {"иное", "255"}
        };

        /// <summary>
        /// Returns the Value of the member's first custom attribute, cast to EnumMemberAttribute.
        /// It gives null when the member has no attributes. It gives "(unknown)" when any step
        /// throws, such as for a value with no named member, where GetMember returns an empty
        /// array, or when the first attribute is of another type.
        /// </summary>
        public static string GetEnumMemberValue(this Enum enumItem)
        {
            var retVal = "(unknown)";

            try
            {
                var attributes = enumItem.GetType().GetMember(enumItem.ToString())[0].GetCustomAttributes(false);
                retVal = (attributes == null || attributes.Length == 0) ? null : ((EnumMemberAttribute) attributes[0]).Value;
            }
            catch
            {
                // ignored
            }

            return retVal;
        }

        /// <summary>
        /// Lazily yields chunkSize-character pieces with a shorter tail: "abcde" with 2 gives "ab",
        /// "cd", "e". An empty string yields nothing, and a null string throws only once
        /// enumeration starts.
        /// </summary>
        public static IEnumerable<string> SplitStr(this string str, int chunkSize)
        {
            for (var i = 0; i < str.Length; i += chunkSize)
                yield return str.Substring(i, Math.Min(chunkSize, str.Length - i)) ?? "";
        }

        /// <summary>
        /// A new serializer per call, with handlers that forward skipped attributes, nodes and
        /// elements to protocol.Notify rather than dropping them unseen.
        /// </summary>
        public static TClass Deserialize<TClass>(this XElement xElement, SyveTia protocol) where TClass : class
        {
            var serializer = new XmlSerializer(typeof(TClass));

            serializer.UnknownAttribute += (s, a) =>
            {
                var attr = a.Attr;
                protocol.Notify($"Unknown attribute {attr.Name}='{attr.Value}'");
            };

            serializer.UnknownNode += (s, a) => { protocol.Notify("Unknown Node:" + a.Name + "\t" + a.Text); };

            serializer.UnknownElement += (s, a) =>
                { protocol.Notify("Unknown Element:" + a.Element.Name + "\t" + a.Element.InnerXml); };

            serializer.UnreferencedObject +=
                (s, a) => { protocol.Notify("Unreferenced Object:" + a.UnreferencedId + "\t" + a.UnreferencedObject); };

            return (TClass) serializer.Deserialize(xElement.CreateReader());
        }

        /// <summary>
        /// "12|30" with pos 1 gives 30. Null, empty, or anything but exactly two parts gives 0. pos
        /// must be 0 or 1, and a non-numeric part throws.
        /// </summary>
        public static int GetInOutI(this string str, int pos)
        {
            if (string.IsNullOrEmpty(str))
                return 0;

            var sums = str.Split('|');

            return sums.Length != 2 ? 0 : Convert.ToInt32(sums[pos].Trim());
        }

        /// <summary>
        /// The part counts hundredths: "1250|75" with pos 0 gives 12.5. The decimal cast before
        /// dividing keeps the fraction.
        /// </summary>
        public static decimal GetInOut(this string str, int pos)
        {
            if (string.IsNullOrEmpty(str))
                return 0;

            var sums = str.Split('|');

            return sums.Length != 2 ? 0 : (decimal) Convert.ToInt32(sums[pos].Trim()) / 100;
        }

        public static string GetTryToSendOkp(this SyveTia protocol, string message, string address, int port)
        {
            // This runs outside the try, so a malformed hex string reaches the caller as the raw
            // conversion exception, not as SolrerexException.
            var msgBytes = message.Hex2Byte();

            try
            {
                if (msgBytes == null)
                    throw new Exception("Ошибка преобразования 16-ричных данных");

                var fdoProtocol = new global::SyveTia.ExternalSender.Fdo();

                protocol.Notify("Передача данных в ОКП...");

                var responeBytes = fdoProtocol.SendPacket(msgBytes, address, port, global::SyveTia.ExternalSender.Fdo.OPERATOR.OKP);

                if (responeBytes == null)
                    throw new Exception("Получен пустой пакет !");

                protocol.Notify("Получен ответ от ОКП !");

                return responeBytes.Hex2String();
            }
            catch (Exception ex)
            {
                throw new SolrerexException(ex.Message);
            }
        }

        public static string GetTryToSendOism(this SyveTia protocol, string message, string address, int port)
        {
            // As above, hex conversion errors here are not wrapped in SolrerexException.
            var msgBytes = message.Hex2Byte();

            try
            {
                if (msgBytes == null)
                    throw new Exception("Ошибка преобразования 16-ричных данных");

                var fdoProtocol = new global::SyveTia.ExternalSender.Fdo();

                protocol.Notify("Передача документа в ОИСМ...");

                var responeBytes = fdoProtocol.SendPacket(msgBytes, address, port, global::SyveTia.ExternalSender.Fdo.OPERATOR.OISM);

                if (responeBytes == null)
                    throw new Exception("Получен пустой пакет !");

                protocol.Notify("Получен ответ от ОИСМ !");

                return responeBytes.Hex2String();
            }
            catch (Exception ex)
            {
                throw new SolrerexException(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the OKP and OISM senders, hex conversion, its null check and creating Fdo happen
        /// before the try, so their exceptions reach the caller unwrapped.
        /// </summary>
        public static string GetTryToSendOfd(this SyveTia protocol, string message, string address, int port)
        {
            protocol.Notify($"TryToSendOFD >> Установка соединения с {address}:{port}...");

            var msgBytes = message.Hex2Byte();

            if (msgBytes == null)
                throw new Exception("Ошибка преобразования 16-ричных данных");

            var fdoProtocol = new global::SyveTia.ExternalSender.Fdo();

            try
            {
                protocol.Notify("Передача документа в ОФД...");

                var responeBytes = fdoProtocol.SendPacket(msgBytes, address, port, global::SyveTia.ExternalSender.Fdo.OPERATOR.OFD);

                if (responeBytes == null)
                    throw new Exception("Получен пустой пакет !");

                protocol.Notify("Получен ответ от ОФД !");

                return responeBytes.Hex2String();
            }
            catch (Exception ex)
            {
                throw new SolrerexException(ex.Message);
            }
        }

        /// <summary>
        /// Parses digit pairs at even offsets: "0AFF" becomes {0x0A, 0xFF}. An odd length makes the
        /// last Substring throw, and a non-hex pair throws FormatException.
        /// </summary>
        private static byte[] Hex2Byte(this string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// BitConverter gives "0A-FF" for {0x0A, 0xFF}; dropping the dashes leaves "0AFF", the same
        /// form the send methods accept.
        /// </summary>
        private static string Hex2String(this byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
