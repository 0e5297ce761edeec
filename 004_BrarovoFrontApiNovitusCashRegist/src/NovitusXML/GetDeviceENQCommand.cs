/*
 * Builds the outgoing packet root with one enq child element whose enq attribute holds the
 * constructor's value.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetDeviceENQCommand
    {
        /// <summary>
        /// Kept for XmlSerializer; an instance made this way has ENQ null, so the packet is written
        /// with no enq element.
        /// </summary>
        public GetDeviceENQCommand()
        {
        }

        public GetDeviceENQCommand(string enq)
        {
            ENQ = new XmlENQData(enq);
        }

        [XmlElement(ElementName = "enq")]
        public XmlENQData ENQ
        {
            get;
            set;
        }
    }

    [Serializable]
    public class XmlENQData
    {
        public XmlENQData()
        {
        }

        public XmlENQData(string enq)
        {
            ENQ = enq;
        }

        [XmlAttribute(AttributeName = "enq")]
        public string ENQ
        {
            get;
            set;
        }
    }
}
