/*
 * Builds a <packet><info action="..." version="..." date="..."/></packet> request; the constructor
 * with arguments forwards all three strings to XmlInfoData, which writes each one as an attribute
 * of the info element.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetVersionCommand
    {

        public GetVersionCommand()
        {
        }

        public GetVersionCommand(string action, string version, string date)
        {
            Info = new XmlInfoData(action, version, date);
        }

        [XmlElement(ElementName = "info")]
        public XmlInfoData Info { get; set; }
    }

    [System.Serializable]
    public class XmlInfoData
    {
        /// <summary>
        /// Needed by XmlSerializer, which creates instances through a public parameterless
        /// constructor.
        /// </summary>
        public XmlInfoData()
        {
        }

        public XmlInfoData(string action, string version, string date)
        {
            XmlAction = action;
            XmlVersion = version;
            // The date is kept as a string and written unchanged, so its format is whatever the
            // caller supplies.
            XmlDate = date;
        }

        [XmlAttribute(AttributeName = "action")]
        public string XmlAction { get; set; }

        [XmlAttribute(AttributeName = "version")]
        public string XmlVersion { get; set; }

        [XmlAttribute(AttributeName = "date")]
        public string XmlDate { get; set; }
    }
}
