using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using Brarovo.Front.Api.Data.Device.Tasks;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension
{
    /// <summary>
    /// XML conversion of the printer's packets, text fitting and timing of device calls.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// One line of XML without declaration or namespaces; empty elements are written as
        /// "&lt;name ... /&gt;", which the worker rewrites for some commands.
        /// </summary>
        public static string SerializeXml<T>(T value)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false };

            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text, settings))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, value, namespaces);
                }
                return text.ToString();
            }
        }

        public static T DeserializeXml<T>(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                throw new ArgumentException("Empty reply from the printer.");

            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Trimmed text cut to at most maxLength characters; null gives an empty string.
        /// </summary>
        public static string NormalizeString(string text, int maxLength)
        {
            var trimmed = (text ?? string.Empty).Trim();
            return trimmed.Length > maxLength ? trimmed.Substring(0, maxLength) : trimmed;
        }

        /// <summary>
        /// Runs the action and logs how long it took; exceptions pass through.
        /// </summary>
        public static void WatchTimer(Action action, [CallerMemberName] string method = "")
        {
            var watch = Stopwatch.StartNew();
            try
            {
                action();
            }
            finally
            {
                PluginContext.Log.DebugInfo(method + " took " + watch.ElapsedMilliseconds + " ms");
            }
        }

        /// <summary>
        /// The customer's address as one line; empty when there is none.
        /// </summary>
        public static string GetCustomerAddress(CustomerDetailsInfo customer)
        {
            return customer?.Address?.Trim() ?? string.Empty;
        }
    }
}
