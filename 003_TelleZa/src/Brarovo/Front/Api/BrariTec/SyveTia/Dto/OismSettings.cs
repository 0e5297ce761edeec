/*
 * Maps the OK element's OISM and PORT attributes. A new instance holds Port 0, which is written,
 * while -1 matches DefaultValue and is omitted.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    [Serializable]
    [XmlRoot(ElementName = "OK")]
    public class OismSettings
    {
        [XmlAttribute(AttributeName = "OISM")]
        [DefaultValue("")]
        public string Address { get; set; }
        [XmlAttribute(AttributeName = "PORT")]
        [DefaultValue(-1)]
        public int Port { get; set; }
    }
}
