/*
 * Expands the device's taxation-system bitmask into a fixed list of six entries, one per taxation
 * system, in bit order. Bit i of kktSno sets Active on the entry whose TaxType is 2 to the power
 * i, from 1 for basic taxation up to 32 for the patent system.
 */
using Brarovo.Front.Api.Data.Device.Settings;
using System.Collections.Generic;

namespace Brarovo.Front.Api.StCashRegisterPlugin
{
    public class TaxTypeAdapter
    {
        public Data.Device.Tasks.TaxationSystem TaxationSystem { get; }
        public bool Active { get; }
        public int TaxType { get; }
        public string Name { get; }

        /// <summary>
        /// Private, so Adapt is the only way to create entries.
        /// </summary>
        private TaxTypeAdapter(Data.Device.Tasks.TaxationSystem taxationSystem, int taxType, bool active, string name)
        {
            TaxationSystem = taxationSystem;
            TaxType = taxType;
            Active = active;
            Name = name;
        }

        /// <summary>
        /// Always returns all six entries, whether active or not. For kktSno 5, binary 101, the
        /// entries with TaxType 1 and 4 are active. Bits above the sixth are ignored, and -1 marks
        /// all six active.
        /// </summary>
        public static List<TaxTypeAdapter> Adapt(int kktSno)
        {
            var mask = FromBitMask(kktSno);
            return new List<TaxTypeAdapter>
            {
                new TaxTypeAdapter(
                    Data.Device.Tasks.TaxationSystem.BasicTaxation,
                    1,
                    mask[0],
                    "Базовая"
                ),
                new TaxTypeAdapter(
                    Data.Device.Tasks.TaxationSystem.SimplifiedIncome,
                    2,
                    mask[1],
                    "Упрощенная Доход"
                ),
                new TaxTypeAdapter(
                    Data.Device.Tasks.TaxationSystem.SimplifiedProfit,
                    4,
                    mask[2],
                    "Упрощенная Доход минус Расход"
                ),
                new TaxTypeAdapter(
                    Data.Device.Tasks.TaxationSystem.SingleTaxOnImputedIncome,
                    8,
                    mask[3],
                    "Единый налог на вмененный доход"
                ),
                new TaxTypeAdapter(
                    Data.Device.Tasks.TaxationSystem.SingleAgriculturalTax,
                    16,
                    mask[4],
                    "Удиный сельскохозяйственный налог"
                ),
                new TaxTypeAdapter(
                    Data.Device.Tasks.TaxationSystem.PatentTaxationSystem,
                    32,
                    mask[5],
                    "Патентная система налогообложения"
                )
            };
        }

        /// <summary>
        /// Checks bits 0 to 5 only; result[i] is true when bit i of mask is set.
        /// </summary>
        private static bool[] FromBitMask(int mask)
        {
            bool[] result = new bool[6];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (mask & (1 << i)) != 0;
            }
            return result;
        }
    }
}
