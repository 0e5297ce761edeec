/*
 * Holds shared helpers for the fiscal-register code: a VAT rate table with a lookup that picks a
 * rate id for a sale line, ILog extensions that write JSON or text through Info only when a debug
 * flag is set, and a generic XML serializer. FindTaxId reads Taxes, and the first and third
 * entries of Taxes depend on a date flag that is fixed when the class initializes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.BrariTec
{
    internal static class PluginHelpers
    {
        /// <summary>
        /// Read once at type initialization and must stay declared above Taxes, because static
        /// initializers run in textual order and a later position would leave it false while the
        /// list is built; the rates then stay fixed until the process restarts.
        /// </summary>
        private static bool Taxes2026Enabled = DateTime.Now >= new DateTime(2026, 1, 1);

        /// <summary>
        /// Ids are the strings "1" to "10"; the two boolean arguments line up with the IsTaxable
        /// and IsCalculated flags that FindTaxId matches against.
        /// </summary>
        public static List<FiscalRegisterTaxItem> Taxes = new List<FiscalRegisterTaxItem>
        {
            // 1 - НДС 20%      2025
            // 1 - НДС 22%      2026
            Taxes2026Enabled
                ? new FiscalRegisterTaxItem("1", true, false, 22, "НДС 22%") 
                : new FiscalRegisterTaxItem("1", true, false, 20, "НДС 20%"),
            // 2 - НДС 10%
            new FiscalRegisterTaxItem("2", true, false, 10, "НДС 10%"),
            // 3 - НДС 20/120   2025
            // 3 - НДС 22/122   2026
            Taxes2026Enabled
                ? new FiscalRegisterTaxItem("3", true, true, 22, "НДС 22/122")
                : new FiscalRegisterTaxItem("3", true, true, 20, "НДС 20/120"),
            // 4 - НДС 10/110
            new FiscalRegisterTaxItem("4", true, true, 10, "НДС 10/110"),
            // 5 - НДС 0%
            new FiscalRegisterTaxItem("5", true, false, 0, "НДС 0%"),
            // 6 - БЕЗ НДС
            new FiscalRegisterTaxItem("6", false, false, 0, "БЕЗ НДС"),
            // 7 - НДС 5%
            new FiscalRegisterTaxItem("7", true, false, 5, "НДС 5%"),
            // 8 - НДС 7%
            new FiscalRegisterTaxItem("8", true, false, 7, "НДС 7%"),
            // 9 - НДС 5/105
            new FiscalRegisterTaxItem("9", true, true, 5, "НДС 5/105"),
            // 10 - НДС 7/107   
            new FiscalRegisterTaxItem("10", true, true, 7, "НДС 7/107"),
        };

        /// <summary>
        /// Ignoring reference loops lets debug dumps serialize object graphs with back-references
        /// instead of failing on a self-referencing loop.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static int FindTaxId(ChequeSale item)
        {
            int id;
            // A numeric TaxId wins outright, even if it matches no entry in Taxes.
            if (int.TryParse(item.TaxId, out id))
                return id;

            // Non-taxable lines skip Vat entirely and get 6.
            if (item.IsTaxable)
            {
                if (item.Vat != null)
                {
                    // The first entry with equal percent and both flags equal is used: a 10% line
                    // flagged calculated resolves to "4", a non-calculated one to "2".
                    var taxItem = Taxes.FirstOrDefault(x => x.TaxPercent == item.Vat.Value
                        && x.IsTaxable == item.IsTaxable
                        && x.IsCalculated == item.IsCalculated);
                    if (taxItem != null)
                        return Convert.ToInt32(taxItem.TaxId);

                    // Fallback when the table has no match, e.g. a 20% line while the table holds
                    // the 22% entries: both 20 and 22 map to 3 or 1 by IsCalculated, and any other
                    // percent throws.
                    switch (item.Vat.Value)
                    {
                        case 20:
                        case 22:
                            // 1 - НДС 20%/22%, 3 - НДС 20/120 / 22/122
                            id = item.IsCalculated ? 3 : 1;
                            break;
                        default:
                            throw new DeviceException(
                                $"НЕ НАЙДЕНА СТАВКА У ПОЗИЦИИ '{item.Name}' ({item.Code}) taxPercent={item.Vat} / isTaxable={item.IsTaxable} / isCalculated={item.IsCalculated}");
                    }
                }
                else
                {
                    throw new DeviceException(
                        $"НЕИЗВЕСТНАЯ НАЛОГОВАЯ СТАВКА У ПОЗИЦИИ '{item.Name}' ({item.Code}) (item.Vat=null).");
                }
            }
            else
            {
                // 6 - БЕЗ НДС
                id = 6;
            }

            return id;
        }


        // ReSharper disable once InconsistentNaming
        public static void Debug(this ILog log, object data, bool debug, [CallerMemberName] string className = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            if (debug == false)
                return;

            var serialized = JsonConvert.SerializeObject(data, JsonSerializerSettings);
            // Passing a string picks the string overload, which checks the flag again and writes
            // the line; className receives the caller's member name via CallerMemberName.
            Debug(log, $"{className} (file:{System.IO.Path.GetFileName(filename)} , line {lineNumber}) ::\n" + serialized, debug);
        }

        // ReSharper disable once InconsistentNaming
        public static void Debug(this ILog log, string text, bool debug)
        {
            if (debug == false)
                return;

            log.Info("(DEBUG) " + text);
        }

        // ReSharper disable once InconsistentNaming
        public static void DebugJson(this ILog log, object obj)
        {
            var serialized = JsonConvert.SerializeObject(obj, JsonSerializerSettings);
            log.Info("(DEBUG) " + serialized);
        }

        /// <summary>
        /// Преобразовывает сложный объект в Xml-строку.
        /// </summary>
        /// <typeparam name="T">Обобщенный тип</typeparam>
        /// <param name="value">Сериализуемый объект</param>
        /// <returns>Xml-строка, представляющая обобщенный объект</returns>
        public static string ToXml<T>(this T value)
        {
            // For value types this test is false, so only null references and empty nullables
            // return an empty string.
            if (value == null)
                return string.Empty;

            try
            {
                var stringWriter = new StringWriter();
                // With no declaration and no indentation, the result is the bare XML on a single
                // line.
                var settings = new System.Xml.XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Encoding = Encoding.UTF8,
                    Indent = false
                };
                var serializer = new XmlSerializer(typeof(T));

                using (var writer = System.Xml.XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(writer, value);
                    return stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any serializer failure, including a type XmlSerializer cannot handle, is
                // rethrown as a plain Exception with the original as InnerException.
                throw new Exception("An error occurred", ex);
            }
        }


    }
}
