/*
 * Helpers for the device layer: the code page used for device text, a unit-code table, a binary
 * deep copy, cheque line reworking, enum and string parsing, XML deserialization with diagnostics,
 * and hex-packet sending. GenerateNewChequeTaskSales walks the cheque lines and may rewrite each
 * line's price. It may also replace a line with one- or two-part splits built by Clone and the two
 * TrySplit helpers, and then puts any leftover total difference on the last line. The three
 * GetTryToSend methods share one path: hex text becomes bytes through Hex2Byte, a new Fdo sends
 * them, and the reply returns as hex through Hex2String, with failures inside the send rethrown as
 * SolrerexException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Brarovo.Front.Api.BrariTec.SyveTia.ExternalSender;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.BrariTec.SyveTia
{
    internal static class Extensions
    {
        /// <summary>
        /// Code page windows-1251 (Cyrillic) is used both here and by LanSolrerexLowProtocol, to
        /// turn command strings into bytes and reply bytes back into text.
        /// </summary>
        public static readonly Encoding DeviceEncoding = Encoding.GetEncoding("windows-1251");

        /// <summary>
        /// Maps unit abbreviations to code strings. Lookup uses the default comparer, so keys must
        /// match exactly, including case.
        /// </summary>
        public static readonly Dictionary<string, string> UnitDict = new Dictionary<string, string>
        {
            { "шт", "0" },
            { "гр", "10" },
            { "кг", "11" },
            { "т", "12" },
            { "см", "20" },
            { "дм", "21" },
            { "м", "22" },
            { "кв.см", "30" },
            { "кв.дм", "31" },
            { "кв.м", "32" },
            { "мл", "40" },
            { "л", "41" },
            { "куб.м", "42" },
            { "квт.ч", "50" },
            { "гкал", "51" },
            { "сут", "70" },
            { "час", "71" },
            { "мин", "72" },
            { "сек", "73" },
            { "Кб", "80" },
            { "Мб", "81" },
            { "Гб", "82" },
            { "Тб", "83" },
            { "иное", "255" }
        };

        /// <summary>
        /// Deep-copies source by a BinaryFormatter round-trip through a memory stream, so the copy
        /// shares no references with the original. The type check comes before the null check, so a
        /// non-serializable T throws ArgumentException even when source is null. A null source of a
        /// serializable type returns default(T). The split code uses these copies to build
        /// independent ChequeSale lines.
        /// </summary>
        private static T Clone<T>(T source)
        {
            if (!typeof(T).IsSerializable)
                throw new ArgumentException("The type must be serializable.", nameof(source));

            if (ReferenceEquals(source, null))
                return default(T);

            using (var stream = new System.IO.MemoryStream())
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(stream, source);
                // The stream has to be rewound after writing, otherwise deserialization would
                // start reading at its end.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Корректировка передачи цены в чек из-за особенностей округления принтера
        /// </summary>
        public static (decimal increaseSum, decimal discountSum) CalculateAdjustmentSafe(decimal price, decimal amount, decimal paidSum)
        {
            // перевод в копейки (целые числа, чтобы не было ошибки округления)
            var priceKop = (long)Math.Round(price * 100M);
            // Math.Round on decimals rounds halves to even, unlike the RoundAwayFromZero helper
            // used elsewhere in this class. The amount keeps only three decimals before the
            // comparison.
            var amountGram = (long)Math.Round(amount * 1000.0M);
            var paidSumKop = (long)Math.Round(paidSum * 100M);

            // Integer division truncates. Example: price 10.00, amount 0.333, paid 3.34 gives
            // 1000*333/1000 = 333 kopecks calculated, so diff = +1 and the result is (0.01, 0).
            var calcPaidSumKop = priceKop * amountGram / 1000;
            var diff = paidSumKop - calcPaidSumKop;
            // A negative diff (paid less) becomes the second tuple element, the discount, and a
            // positive one (paid more) the first, the increase. Zero gives (0, 0).
            if (diff < 0L)
                return (0m, (decimal)(-diff) / 100.0M);

            return diff > 0L
                ? ((decimal)diff / 100.0M, 0m)
                : (0m, 0m);
        }

        /// <summary>
        /// Rebuilds the cheque lines so that each line's price times amount agrees with its sum to
        /// within a kopeck. The returned list holds the original ChequeSale objects, mutated in
        /// place, next to clones created for splits. Null Price, Amount or Sum are read as zero,
        /// and any line with a negative sum aborts the whole run with DeviceException.
        /// </summary>
        public static List<ChequeSale> GenerateNewChequeTaskSales(this List<ChequeSale> chequeTaskSales)
        {
            // ind is never changed, so every first-unit part built below gets amount 1.
            var ind = 1;

            PluginContext.Log.Info("GenerateNewChequeTaskSales :: корректировка товарных позиций ...");
            var newChequeTaskSales = new List<ChequeSale>();
            // The total before rework is kept so the end of the method can compare it with the
            // total after and push any difference onto the last line.
            var chequeTotalSum = chequeTaskSales.Sum(x => x.Sum ?? 0m);

            foreach (var chequeTaskSale in chequeTaskSales)
            {
                PluginContext.Log.Info($"GenerateNewChequeTaskSales :: Позиция '{chequeTaskSale.Name}' / {chequeTaskSale.Amount}");
                var sum = chequeTaskSale.Sum ?? 0m;
                var price = chequeTaskSale.Price ?? 0m;
                var amount = chequeTaskSale.Amount ?? 0m;
                // A line counts as marked only when its marking code starts with "###". A missing
                // Ffd12 or marking code counts as unmarked.
                var hasMarking = chequeTaskSale.Ffd12?.MarkingCode?
                    .StartsWith("###") == true;

                if (sum < 0m)
                {
                    throw new DeviceException("Обнаружена позиция с отрицательной суммой. " +
                    $"Название='{chequeTaskSale.Name}', Артикул='{chequeTaskSale.Code}', Цена={price:0.00}, Кол-во={amount:0.###}, Сумма={sum:0.00}");
                }

                if (hasMarking)
                {
                    PluginContext.Log.Warn($"GenerateNewChequeTaskSales :: У позиции есть маркировка");

                    // For marked lines the increase and discount, both as percents and as sums,
                    // are copied from the OrderCalculator.Calculate result before any price
                    // rework. The branches below change only Price, Sum and Amount, so these four
                    // values carry over into any clones.
                    var dataCalculator = OrderCalculator.Calculate(price, amount, sum);

                    PluginContext.Log.Warn($"GenerateNewChequeTaskSales :: " + dataCalculator.ToString());

                    chequeTaskSale.Increase = dataCalculator.IncreasePercent;
                    chequeTaskSale.Discount = dataCalculator.DiscountPercent;
                    chequeTaskSale.IncreaseSum = dataCalculator.IncreaseSum;
                    chequeTaskSale.DiscountSum = dataCalculator.DiscountSum;
                }

                // Lines with amount up to 1 are never split. For zero or negative amounts the
                // price is left unchanged, so no division by the amount happens.
                if (amount <= 1)
                {
                    // если кол-во <=1, товарная позиция только одна, добавляем
                    if (amount > 0m)
                    {
                        // Example: price 10.00, amount 0.5, sum 4.00 gives a calculated 5.00,
                        // which is off by 1.00, so the price becomes 8.00. With sum 5.01 the gap
                        // is exactly 0.01, which is not above the limit, so the price stays 10.00.
                        var adjustedPrice = RoundAwayFromZero(sum / amount, 2);
                        var calculatedSum = RoundAwayFromZero(price * amount, 2);
                        var diff = Math.Abs(calculatedSum - sum);

                        if (diff > 0.01m)
                        {
                            chequeTaskSale.Price = adjustedPrice;
                            chequeTaskSale.Sum = sum;
                            PluginContext.Log.Info(
                                $"GenerateNewChequeTaskSales :: кол-во <=1. Корректируем Price с {price} на {chequeTaskSale.Price} для Amount={amount}, Sum={chequeTaskSale.Sum} (разница суммы: {diff})");
                        }
                        else
                        {
                            chequeTaskSale.Sum = sum;
                            chequeTaskSale.Price = price; // Используем оригинальную цену
                            PluginContext.Log.Info(
                                $"GenerateNewChequeTaskSales :: кол-во <=1. Price={chequeTaskSale.Price}, Sum={chequeTaskSale.Sum}, Amount={chequeTaskSale.Amount}");
                        }
                    }
                    else
                    {
                        chequeTaskSale.Sum = sum;
                        chequeTaskSale.Price = price; // Используем оригинальную цену даже для amount=0
                        PluginContext.Log.Info(
                            $"GenerateNewChequeTaskSales :: кол-во <=1 (Amount=0). Price={chequeTaskSale.Price}, Sum={chequeTaskSale.Sum}, Amount={chequeTaskSale.Amount}");
                    }
                    newChequeTaskSales.Add(chequeTaskSale);
                    continue;
                }

                // Для amount > 1 выполняем корректировку price в пределах одной позиции
                // Вычисляем расчетную сумму: price * amount
                var calculatedTotal = RoundAwayFromZero(price * amount, 2);
                var diffSum = sum - calculatedTotal;
                
                PluginContext.Log.Info(
                    $"GenerateNewChequeTaskSales :: Amount>1. Расчётная сумма: {calculatedTotal}, Оригинальная: {sum}, Разница: {diffSum}");

                // Для товаров с маркировкой при большой разнице или когда Price≈Sum
                if (hasMarking)
                {
                    // КРИТИЧНО: Если diffSum слишком большая (более 50% от суммы) или price≈sum, корректируем Price
                    if (Math.Abs(diffSum) > sum * 0.5m || sum <= price)
                    {
                        PluginContext.Log.Warn(
                            $"GenerateNewChequeTaskSales :: Маркировка с Amount>1: Price≈Sum или большое расхождение. Корректируем Price для всего товара.");
                        
                        // Корректируем Price чтобы Sum = amount * correctedPrice
                        var correctedPrice = RoundAwayFromZero(sum / amount, 2);
                        chequeTaskSale.Price = correctedPrice;
                        chequeTaskSale.Sum = sum;
                        
                        // Проверяем расхождение
                        var verifyCalc = RoundAwayFromZero(correctedPrice * amount, 2);
                        PluginContext.Log.Info(
                            $"GenerateNewChequeTaskSales :: Price скорректирован с {price} на {correctedPrice}, Sum={sum}, проверка: {correctedPrice} * {amount} = {verifyCalc}");
                        
                        // A split is tried only when the corrected price still misses the sum by
                        // more than a kopeck. Example: amount 100, sum 1.50 gives price 0.02 and a
                        // check of 2.00. The one-plus-remainder split fails because 1.50 - 1.98 is
                        // negative, so the two-price split yields 50 × 0.01 plus 50 × 0.02.
                        if (Math.Abs(verifyCalc - sum) > 0.01m &&
                            (TrySplitByOneAndRemainder(chequeTaskSale, sum, correctedPrice, amount, out var markingRecalcSplitItems) ||
                             TrySplitIntegerAmountByTwoPrices(chequeTaskSale, sum, amount, out markingRecalcSplitItems)))
                        {
                            newChequeTaskSales.AddRange(markingRecalcSplitItems);
                            PluginContext.Log.Info("GenerateNewChequeTaskSales :: Применен fallback-разбор для целого количества.");
                            continue;
                        }
                        
                        // If neither split applies, the line stays as one item carrying the
                        // corrected price.
                        newChequeTaskSales.Add(chequeTaskSale);
                        continue;
                    }
                }

                // если расхождение отсутствует, просто добавляем
                if (diffSum == 0.0M)
                {
                    PluginContext.Log.Info("GenerateNewChequeTaskSales :: расхождение не выявлено, добавляем как есть.");
                    newChequeTaskSales.Add(chequeTaskSale);
                    continue;
                }

                // если расхождение есть, обрабатываем через выделение единственной первой позиции
                var restAmount = amount - 1.0M;
                var restSumResult = RoundAwayFromZero(price * restAmount, 2);
                var firstSumResult = sum - restSumResult;

                // Проверяем, что расчет корректен
                if (firstSumResult <= 0 || restSumResult < 0)
                {
                    PluginContext.Log.Warn(
                        $"GenerateNewChequeTaskSales :: Некорректное разбиение (firstSum={firstSumResult}, remainderSum={restSumResult}). Корректируем Price для всего товара.");
                    
                    var correctedPriceForAll = RoundAwayFromZero(sum / amount, 2);
                    chequeTaskSale.Price = correctedPriceForAll;
                    chequeTaskSale.Sum = sum;
                    
                    var verifyCalcAll = RoundAwayFromZero(correctedPriceForAll * amount, 2);
                    PluginContext.Log.Info(
                        $"GenerateNewChequeTaskSales :: Price скорректирован с {price} на {correctedPriceForAll}, Sum={sum}, проверка: {correctedPriceForAll} * {amount} = {verifyCalcAll}");
                    
                    // Same fallback order as for marked lines: the one-plus-remainder split first,
                    // then the two-price split.
                    if (Math.Abs(verifyCalcAll - sum) > 0.01m &&
                        (TrySplitByOneAndRemainder(chequeTaskSale, sum, correctedPriceForAll, amount, out var recalcSplitItems) ||
                         TrySplitIntegerAmountByTwoPrices(chequeTaskSale, sum, amount, out recalcSplitItems)))
                    {
                        newChequeTaskSales.AddRange(recalcSplitItems);
                        PluginContext.Log.Info("GenerateNewChequeTaskSales :: Применен fallback-разбор для целого количества.");
                        continue;
                    }
                    
                    newChequeTaskSales.Add(chequeTaskSale);
                    continue;
                }

                PluginContext.Log.Info($"GenerateNewChequeTaskSales :: Разбиение: первая позиция Sum={firstSumResult}/1, остаток Sum={restSumResult}/{restAmount}");

                // Both parts are clones, so on this path the input line itself is not added. The
                // clones keep all other fields, including marking data.
                var chequeTask1stSale = Clone(chequeTaskSale);
                chequeTask1stSale.Amount = ind;
                chequeTask1stSale.Price = firstSumResult;
                chequeTask1stSale.Sum = firstSumResult;

                newChequeTaskSales.Add(chequeTask1stSale);
                PluginHelpers.DebugJson(PluginContext.Log, chequeTask1stSale);

                // Добавляем остаток только если он больше нуля
                if (restAmount > 0)
                {
                    var chequeTaskRestSales = Clone(chequeTaskSale);
                    chequeTaskRestSales.Amount = restAmount;
                    chequeTaskRestSales.Price = price; // Используем оригинальную цену для остатка
                    chequeTaskRestSales.Sum = restSumResult;

                    newChequeTaskSales.Add(chequeTaskRestSales);
                    PluginHelpers.DebugJson(PluginContext.Log, chequeTaskRestSales);
                }
            }

            // корректируем итоговую сумму, если она отличается от исходной
            var newChequeTotalSum = newChequeTaskSales.Sum(x => x.Sum ?? 0m);
            var finalSumDiff = chequeTotalSum - newChequeTotalSum;

            PluginContext.Log.Info($"Общая сумма до: {chequeTotalSum}");
            PluginContext.Log.Info($"Общая сумма после: {newChequeTotalSum}");

            // Nothing is done for an empty list. Otherwise the whole difference goes onto the last
            // line's sum, and its price is recomputed from the new sum.
            if (finalSumDiff != 0m && newChequeTaskSales.Count > 0)
            {
                PluginContext.Log.Warn($"GenerateNewChequeTaskSales :: Корректировка итоговой суммы на {finalSumDiff}");
                // The last line may be one of the input objects, so this change also shows in the
                // caller's original list.
                var lastChequeSale = newChequeTaskSales[newChequeTaskSales.Count - 1];
                lastChequeSale.Sum = (lastChequeSale.Sum ?? 0m) + finalSumDiff;

                var lastAmount = lastChequeSale.Amount ?? 0m;
                if (lastAmount > 0m)
                {
                    lastChequeSale.Price = RoundAwayFromZero((lastChequeSale.Sum ?? 0m) / lastAmount, 2);
                    var lastDiff = RoundAwayFromZero((lastChequeSale.Price ?? 0m) * lastAmount, 2) - (lastChequeSale.Sum ?? 0m);

                    // If the recomputed price cannot reproduce the new sum within a kopeck, the
                    // last line is removed and its split parts are appended in its place.
                    if (Math.Abs(lastDiff) > 0.01m &&
                        (TrySplitByOneAndRemainder(lastChequeSale, lastChequeSale.Sum ?? 0m, lastChequeSale.Price ?? 0m, lastAmount, out var tailSplitItems) ||
                         TrySplitIntegerAmountByTwoPrices(lastChequeSale, lastChequeSale.Sum ?? 0m, lastAmount, out tailSplitItems)))
                    {
                        // Заменяем последнюю товарную позицию на разбитые части
                        newChequeTaskSales.RemoveAt(newChequeTaskSales.Count - 1);
                        newChequeTaskSales.AddRange(tailSplitItems);
                        PluginContext.Log.Info("GenerateNewChequeTaskSales :: Финальная позиция заменена на fallback-разбор для целого количества.");
                    }
                }
                PluginContext.Log.Info($"GenerateNewChequeTaskSales :: Скорректированная последняя позиция: Sum={lastChequeSale.Sum}, Price={lastChequeSale.Price}, Amount={lastChequeSale.Amount}");
            }

            PluginContext.Log.Info("GenerateNewChequeTaskSales :: Новый ChequeSales.");
            PluginHelpers.DebugJson(PluginContext.Log, newChequeTaskSales);

            PluginContext.Log.Info("GenerateNewChequeTaskSales :: корректировка товарных позиций выполнена.");
            return newChequeTaskSales;
        }

        /// <summary>
        /// Rounds halves away from zero, so 2.345 gives 2.35 and -2.345 gives -2.35, whereas
        /// decimal.Round's default would give 2.34.
        /// </summary>
        private static decimal RoundAwayFromZero(decimal value, int decimals)
        {
            return decimal.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Splits a whole-number amount into units at a floored price and units one kopeck higher.
        /// Example: sum 10.00, amount 3 gives a floor price of 3.33, leaving 0.01, which is one
        /// kopeck, so the result is 2 × 3.33 plus 1 × 3.34. It returns false with null items for
        /// fractional amounts or amounts up to 1, a negative sum, a remainder that is not a whole
        /// number of kopecks, or parts that miss the sum by more than 0.01.
        /// </summary>
        private static bool TrySplitIntegerAmountByTwoPrices(ChequeSale sourceItem, decimal sourceSum, decimal sourceAmount,
            out List<ChequeSale> splitItems)
        {
            splitItems = null;

            if (sourceAmount <= 1m || sourceAmount % 1m != 0m || sourceSum < 0m)
            {
                return false;
            }

            // Безопасный округленный price для всех, кроме одного элемента
            var safePrice = Math.Floor((sourceSum / sourceAmount) * 100m) / 100m;
            var higherPrice = safePrice + 0.01m;
            if (safePrice < 0m)
            {
                return false;
            }

            var remainderUnits = (sourceSum - (safePrice * sourceAmount)) / 0.01m;
            var roundedRemainder = Math.Round(remainderUnits, 0, MidpointRounding.AwayFromZero);

            // A sum with more than two decimals leaves a fractional kopeck count, and the split is
            // refused.
            if (Math.Abs(remainderUnits - roundedRemainder) > 0.0001m)
            {
                return false;
            }

            if (roundedRemainder < 0m || roundedRemainder > sourceAmount)
            {
                return false;
            }

            var higherAmount = roundedRemainder;
            var baseAmount = sourceAmount - higherAmount;
            var candidates = new List<ChequeSale>();

            // With a zero remainder the higher part is skipped, and one line at the floor price is
            // returned.
            if (baseAmount > 0m)
            {
                var baseItem = Clone(sourceItem);
                baseItem.Amount = baseAmount;
                baseItem.Price = safePrice;
                baseItem.Sum = RoundAwayFromZero(safePrice * baseAmount, 2);
                candidates.Add(baseItem);
            }

            if (higherAmount > 0m)
            {
                var higherItem = Clone(sourceItem);
                higherItem.Amount = higherAmount;
                higherItem.Price = higherPrice;
                higherItem.Sum = RoundAwayFromZero(higherPrice * higherAmount, 2);
                candidates.Add(higherItem);
            }

            var candidatesSum = candidates.Sum(x => x.Sum ?? 0m);
            if (Math.Abs(candidatesSum - sourceSum) > 0.01m)
            {
                return false;
            }

            splitItems = candidates;
            return true;
        }

        /// <summary>
        /// Carves off one unit that absorbs the rounding difference and leaves amount - 1 units at
        /// sourcePrice. Unlike the two-price split, it accepts fractional amounts above 1. It
        /// refuses when the remainder alone reaches or exceeds the sum, because the first unit
        /// would then be priced at zero or below.
        /// </summary>
        private static bool TrySplitByOneAndRemainder(ChequeSale sourceItem, decimal sourceSum, decimal sourcePrice, decimal sourceAmount,
            out List<ChequeSale> splitItems)
        {
            splitItems = null;

            if (sourceAmount <= 1m || sourceSum < 0m)
            {
                return false;
            }

            var remainderAmount = sourceAmount - 1m;
            if (remainderAmount <= 0m)
            {
                return false;
            }

            var remainderSum = RoundAwayFromZero(sourcePrice * remainderAmount, 2);
            var firstSum = sourceSum - remainderSum;
            if (firstSum <= 0m)
            {
                return false;
            }

            var firstItem = Clone(sourceItem);
            firstItem.Amount = 1m;
            firstItem.Price = firstSum;
            firstItem.Sum = firstSum;

            var remainderItem = Clone(sourceItem);
            remainderItem.Amount = remainderAmount;
            remainderItem.Price = sourcePrice;
            remainderItem.Sum = remainderSum;

            splitItems = new List<ChequeSale> { firstItem, remainderItem };
            return true;
        }

        /// <summary>
        /// Returns the Value of the first custom attribute on the enum member, cast to
        /// EnumMemberAttribute. A member with no attributes gives null. A value with no named
        /// member, or a first attribute of another type, throws inside the try and gives
        /// "(unknown)".
        /// </summary>
        public static string GetEnumMemberValue(this Enum enumItem)
        {
            var resultText = "(unknown)";

            try
            {
                var member = enumItem.GetType().GetMember(enumItem.ToString())[0];
                var attrs = member.GetCustomAttributes(false);
                resultText = (attrs == null || attrs.Length == 0) ? null : ((EnumMemberAttribute)attrs[0]).Value;
            }
            catch { }

            return resultText;
        }

        /// <summary>
        /// Lazily yields pieces of chunkSize characters, with the last piece shorter: "abcde" with
        /// size 2 gives "ab", "cd", "e". An empty string yields nothing.
        /// </summary>
        public static IEnumerable<string> SplitStr(this string str, int chunkSize)
        {
            for (int i = 0; i < str.Length; i += chunkSize)
                yield return str.Substring(i, System.Math.Min(chunkSize, str.Length - i)) ?? "";
        }

        /// <summary>
        /// Deserializes the element into TClass with XmlSerializer. Unknown attributes, nodes and
        /// elements, and unreferenced objects, do not stop it but are reported through
        /// protocol.Notify.
        /// </summary>
        public static TClass Deserialize<TClass>(this XElement xElement, SyveTia protocol) where TClass : class
        {
            var formatter = new XmlSerializer(typeof(TClass));
            // Print information about unknown nodes and possible errors during deserialization
            formatter.UnknownAttribute += (_, args) =>
            {
                var attr = args.Attr;
                protocol.Notify("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
            };

            formatter.UnknownNode += (_, args) =>
            {
                protocol.Notify("Unknown Node:" + args.Name + "\t" + args.Text);
            };

            formatter.UnknownElement += (_, args) =>
            {
                protocol.Notify("Unknown Element:" + args.Element.Name + "\t" + args.Element.InnerXml);
            };

            formatter.UnreferencedObject += (_, args) =>
            {
                protocol.Notify("Unreferenced Object:" + args.UnreferencedId + "\t" + args.UnreferencedObject?.ToString());
            };

            return (TClass)formatter.Deserialize(xElement.CreateReader());
        }

        /// <summary>
        /// Reads one side of a two-part "a|b" string as an integer, and pos must be 0 or 1. Empty
        /// input, or any other number of parts, gives 0. A non-numeric part throws from
        /// Convert.ToInt32.
        /// </summary>
        public static int GetInOutI(this string str, int pos)
        {
            if (string.IsNullOrEmpty(str))
                return 0;

            var parts = str.Split('|');
            return parts.Length != 2 ? 0 : System.Convert.ToInt32(parts[pos].Trim());
        }

        /// <summary>
        /// Same as GetInOutI but reads the value as hundredths: "150|2550" with pos 1 gives 25.50.
        /// </summary>
        public static decimal GetInOut(this string str, int pos)
        {
            if (string.IsNullOrEmpty(str))
                return 0;

            var parts = str.Split('|');
            return parts.Length != 2 ? 0 : ((decimal)System.Convert.ToInt32(parts[pos].Trim()) / 100);
        }

        /// <summary>
        /// Sends a hex-encoded packet with Fdo.EnumOperator.Okp to address:port and returns the
        /// reply as hex.
        /// </summary>
        public static string GetTryToSendOkp(this SyveTia protocol, string message, string address, int port)
        {
            // Conversion runs outside the try, so bad hex escapes as a plain exception rather than
            // a SolrerexException.
            var sendData = Hex2Byte(message);
            try
            {
                if (sendData == null)
                {
                    throw new Exception("Ошибка преобразования 16-ричных данных");
                }

                // A new Fdo is created for each call, so no receiver object is shared between
                // sends.
                var receiver = new Fdo();

                protocol.Notify("Передача данных в ОКП...");

                var recvPack = receiver.SendPacket(sendData, address, port, Fdo.EnumOperator.Okp);
                if (recvPack == null)
                {
                    throw new Exception("Получен пустой пакет !");
                }

                protocol.Notify("Получен ответ от ОКП !");

                return Hex2String(recvPack);
            }
            catch (Exception ex)
            {
                // The new exception is built from the message alone, so callers see neither the
                // inner exception nor its type.
                throw new SolrerexException(ex.Message);
            }
        }

        /// <summary>
        /// Same path as GetTryToSendOkp, but sent with Fdo.EnumOperator.Oism and its own progress
        /// messages.
        /// </summary>
        public static string GetTryToSendOism(this SyveTia protocol, string message, string address, int port)
        {
            var sendData = Hex2Byte(message);
            try
            {
                if (sendData == null)
                {
                    throw new Exception("Ошибка преобразования 16-ричных данных");
                }

                var receiver = new Fdo();

                protocol.Notify("Передача документа в ОИСМ...");

                var recvPack = receiver.SendPacket(sendData, address, port, Fdo.EnumOperator.Oism);
                if (recvPack == null)
                {
                    throw new Exception("Получен пустой пакет !");
                }

                protocol.Notify("Получен ответ от ОИСМ !");

                return Hex2String(recvPack);
            }
            catch (Exception ex)
            {
                throw new SolrerexException(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other two senders, it reports the target before sending, and the null check
        /// and Fdo creation sit outside the try, so their exceptions reach the caller unwrapped.
        /// </summary>
        public static string GetTryToSendOfd(this SyveTia protocol, string message, string address, int port)
        {
            protocol.Notify($"TryToSendOFD >> Установка соединения с {address}:{port}...");

            // Conversion errors here are not wrapped. Only failures inside the try become
            // SolrerexException.
            var sendData = Hex2Byte(message);

            if (sendData == null)
            {
                throw new Exception("Ошибка преобразования 16-ричных данных");
            }

            var receiver = new Fdo();

            try
            {
                protocol.Notify("Передача документа в ОФД...");

                var recvPack = receiver.SendPacket(sendData, address, port, Fdo.EnumOperator.Ofd);

                if (recvPack == null)
                {
                    throw new Exception("Получен пустой пакет !");
                }

                protocol.Notify("Получен ответ от ОФД !");

                return Hex2String(recvPack);
            }
            catch (Exception ex)
            {
                throw new SolrerexException(ex.Message);
            }
        }

        /// <summary>
        /// Parses two hex digits at each even offset: "0A1B" gives {0x0A, 0x1B}. Input needs an
        /// even length and only hex digits, otherwise Substring or Convert.ToByte throws.
        /// </summary>
        private static byte[] Hex2Byte(string hex)
        {
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        private static string Hex2String(byte[] bytes)
        {
            // BitConverter gives "0A-1B", and removing the dashes returns "0A1B", the same
            // upper-case form Hex2Byte reads.
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
