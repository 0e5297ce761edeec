/*
 * Reads a <packet><info .../></packet> reply: GetVersionResult maps the info element onto
 * VersionData on top of what CommandResultBase maps. VersionData's three string attributes use the
 * same names as those sent by GetVersionCommand.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetVersionResult : CommandResultBase
    {
        /// <summary>
        /// Stays null when the reply has no info element.
        /// </summary>
        [XmlElement(ElementName = "info")]
        public VersionData Info { get; set; }

        public GetVersionResult()
        {
        }
    }

    [System.Serializable]
    public class VersionData
    {
        public VersionData()
        {
        }

        public VersionData(string action, string version, string date)
        {
            VAction = action;
            VVersion = version;
            Date = date;
        }

        [XmlAttribute(AttributeName = "action")]
        public string VAction { get; set; }

        [XmlAttribute(AttributeName = "version")]
        public string VVersion { get; set; }

        [XmlAttribute(AttributeName = "date")]
        public string Date { get; set; }
    }
}
