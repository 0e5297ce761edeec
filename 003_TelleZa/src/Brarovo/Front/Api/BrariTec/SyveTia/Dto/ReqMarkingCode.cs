/*
 * Maps an OK element whose attributes sit behind pairs of properties: nullable or enum values
 * marked XmlIgnore for code, and Serialized or Legacy companions that XmlSerializer reads and
 * writes. Length, Ext and Res share backing fields with their companions, so setting either side
 * changes both. A missing attribute leaves its nullable value null because the companion setter
 * never runs.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    [Serializable]
    [XmlRoot(ElementName = "OK")]
    public class ReqMarkingCode
    {
        private int? _length;
        private int? _ext;
        private EnumMarkingResult? _res;

        /// <summary>
        /// Writes -1 when Length is null. Reading -1 back yields Length -1, not null, so the two
        /// cases are not told apart after a round trip.
        /// </summary>
        [XmlAttribute(AttributeName = "LENGTH")]
        public int LengthSerialized
        {
             get => _length ?? -1;
             set => _length = value;
        }
        [XmlIgnore]
        public int? Length
        {
            get => _length;
            set => _length = value;
        }
        [XmlAttribute(AttributeName = "Ext")]
        public int ExtSerialized
        {
            get => _ext ?? -1;
            set => _ext = value;
        }
        [XmlIgnore]
        public int? Ext {
            get => _ext;
            set => _ext = value;
        }
        [XmlIgnore]
        public EnumMarkingResult? Res
        {
            get => _res;
            set => _res = value;
        }
        /// <summary>
        /// A null Res is written as CheckingNotPossibleOther, and any integer read is cast to the
        /// enum without checking that it is defined.
        /// </summary>
        [XmlAttribute(AttributeName = "RES")]
        public int ResSerialized
        {
            get => (int)(_res ?? EnumMarkingResult.CheckingNotPossibleOther);
            set => _res = (EnumMarkingResult)value;
        }
        [XmlIgnore]
        public EnumT2004 T2004{ get; set; }
        /// <summary>
        /// Always written as hex with a 0x prefix, e.g. value 26 becomes "0x1A". Int32Converter
        /// accepts that prefix, so the string parses back to 26.
        /// </summary>
        [XmlAttribute(AttributeName = "T2004")]
        public string T2004Legacy
        {
            get=>($"0x{(int)T2004:X}");
            set
            {
                T2004 = (EnumT2004)(int)new Int32Converter().ConvertFromString(value);
            }
        }
        [XmlIgnore]
        public int? T2106 { get; set; }
        /// <summary>
        /// Null leaves the attribute out; otherwise it uses the same 0x hex form as T2004Legacy.
        /// </summary>
        [XmlAttribute(AttributeName = "T2106")]
        public string T2106Legacy
        {
            get => T2106 != null ? $"0x{T2106.Value:X}" : null;
            set
            {
                T2106 = value==null ? (int?)null: (int)new Int32Converter()
                    .ConvertFromString(value);
            }
        }
        [XmlIgnore]
        public int? T2005 { get; set; }
        [XmlAttribute(AttributeName = "T2005")]
        public string T2005Legacy
        {
            get => T2005!=null ? $"0x{T2005.Value:X}" : null;
            set
            {
                T2005 = value == null ? (int?)null : (int)new Int32Converter()
                    .ConvertFromString(value);
            }
        }
        [XmlIgnore]
        public int? T2105 { get; set; }
        /// <summary>
        /// Unlike the hex attributes, T2105, T2100 and T2109 are written and parsed as plain
        /// decimal. int.Parse throws on a 0x value here, so deserialization fails.
        /// </summary>
        [XmlAttribute(AttributeName = "T2105")]
        public string T2105Legacy
        {
            get =>T2105 != null ? Convert.ToString(T2105.Value) : null;
            set
            {
                T2105 = value == null ? (int?)null : int.Parse(value);
            }
        }
        [XmlIgnore]
        public int? T2100 { get; set; }
        [XmlAttribute(AttributeName = "T2100")]
        public string T2100Legacy
        {
            get => T2100 != null ? Convert.ToString(T2100.Value) : null;
            set
            {
                T2100 = value == null ? (int?)null : int.Parse(value);
            }
        }
        [XmlIgnore]
        public int? T2109 { get; set; }
        [XmlAttribute(AttributeName = "T2109")]
        public string T2109Legacy
        {
            get => T2109 != null ? Convert.ToString(T2109.Value) : null;
            set
            {
                T2109 = value == null ? (int?)null : int.Parse(value);
            }
        }

        [XmlText]
        public string Text { get; set; }
    }
}
