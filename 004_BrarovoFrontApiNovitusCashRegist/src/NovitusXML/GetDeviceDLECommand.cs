/*
 * Builds the outgoing packet root with one dle child element whose dle attribute holds the value
 * passed to the constructor.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetDeviceDLECommand
    {
        /// <summary>
        /// Kept for XmlSerializer; an instance made this way has XmlDLE null, and the packet is
        /// written with no dle element.
        /// </summary>
        public GetDeviceDLECommand()
        {
        }

        public GetDeviceDLECommand(string dle)
        {
            XmlDLE = new XmlDLEData(dle);
        }

        [XmlElement(ElementName = "dle")]
        public XmlDLEData XmlDLE
        {
            get;
            set;
        }
    }

    [Serializable]
    public class XmlDLEData
    {
        public XmlDLEData()
        {
        }

        public XmlDLEData(string dle)
        {
            DLE = dle;
        }

        [XmlAttribute(AttributeName = "dle")]
        public string DLE
        {
            get;
            set;
        }
    }
}
