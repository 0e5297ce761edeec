/*
 * Reads the reply to the dle request: the packet root becomes GetDeviceDLEResult, derived from
 * CommandResultBase, and its dle child fills XmlResponseDLEData with three status attributes kept
 * as raw strings.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetDeviceDLEResult: CommandResultBase
    {
        /// <summary>
        /// Stays null when the reply holds no dle element, so check it before reading the three
        /// flags.
        /// </summary>
        [XmlElement(ElementName = "dle")]
        public XmlResponseDLEData DLEData
        {
            get;
            set;
        }
    }

    [Serializable]
    public class XmlResponseDLEData
    {
        public XmlResponseDLEData()
        {
        }

        public XmlResponseDLEData(string online, string papererror, string printererror)
        {
            OnLine = online;
            PaperError = papererror;
            PrinterError = printererror;
        }

        [XmlAttribute(AttributeName = "online")]
        public string OnLine
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "papererror")]
        public string PaperError
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "printererror")]
        public string PrinterError
        {
            get;
            set;
        }
    }
}
