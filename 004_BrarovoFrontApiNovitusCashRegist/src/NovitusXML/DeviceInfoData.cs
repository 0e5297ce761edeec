/*
 * Holds device description values read from or written to XML by XmlSerializer: each property maps
 * to one lower-case attribute, and every value, including the counts and lengths, stays a raw
 * string that callers parse themselves. The class has no XmlRoot, so serialized on its own its
 * element would take the class name.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [Serializable]
    public class DeviceInfoData
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object before it
        /// fills in the attributes.
        /// </summary>
        public DeviceInfoData()
        {
        }

        /// <summary>
        /// All ten parameters are strings, so a swapped argument still compiles and lands under the
        /// wrong attribute; keep this order in step with the assignments below.
        /// </summary>
        public DeviceInfoData(string action, string devicename, string version, string moduleprinterversion, string systemname, string systemversion, string displaycount, string displaylen, string ecopy, string fiscalsize)
        {
            XmlDevAction = action;
            DeviceName = devicename;
            DeviceVersion = version;
            ModulePrinterVersion = moduleprinterversion;
            SystemName = systemname;
            SystemVersion = systemversion;
            DisplayCount = displaycount;
            DisplayLen = displaylen;
            eCopy = ecopy;
            FiscalSize = fiscalsize;
        }

        /// <summary>
        /// A property left null is omitted from the written element, because XmlSerializer writes
        /// no attribute for a null value.
        /// </summary>
        [XmlAttribute(AttributeName = "action")]
        public string XmlDevAction
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "devicename")]
        public string DeviceName
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "version")]
        public string DeviceVersion
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "moduleprinterversion")]
        public string ModulePrinterVersion
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "systemname")]
        public string SystemName
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "systemversion")]
        public string SystemVersion
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "displaycount")]
        public string DisplayCount
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "displaylen")]
        public string DisplayLen
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "ecopy")]
        public string eCopy
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "fiscalsize")]
        public string FiscalSize
        {
            get;
            set;
        }
    }
}
