/*
 * Maps the OK element's OKP and PORT attributes; an empty Address or a Port of -1 is left out when
 * serialized.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    [Serializable]
    [XmlRoot(ElementName = "OK")]
    public class OkpSettings
    {
        [XmlAttribute(AttributeName = "OKP")]
        [DefaultValue("")]
        public string Address { get; set; }
        [XmlAttribute(AttributeName = "PORT")]
        [DefaultValue(-1)]
        public int Port { get; set; }
    }
}
