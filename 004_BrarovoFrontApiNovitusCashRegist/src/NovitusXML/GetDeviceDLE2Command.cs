/*
 * Builds the outgoing packet root with one dle2 child element that carries the constructor's value
 * in its own dle2 attribute.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetDeviceDLE2Command
    {
        /// <summary>
        /// Kept for XmlSerializer; an instance made this way has XmlDLE2 null, so the packet is
        /// written without the dle2 element.
        /// </summary>
        public GetDeviceDLE2Command()
        {
        }

        public GetDeviceDLE2Command(string dle2)
        {
            XmlDLE2 = new XmlDLE2Data(dle2);
        }

        [XmlElement(ElementName = "dle2")]
        public XmlDLE2Data XmlDLE2
        {
            get;
            set;
        }
    }

    [Serializable]
    public class XmlDLE2Data
    {
        public XmlDLE2Data()
        {
        }

        public XmlDLE2Data(string dle2)
        {
            XmlDLE2 = dle2;
        }

        [XmlAttribute(AttributeName = "dle2")]
        public string XmlDLE2
        {
            get;
            set;
        }
    }
}
