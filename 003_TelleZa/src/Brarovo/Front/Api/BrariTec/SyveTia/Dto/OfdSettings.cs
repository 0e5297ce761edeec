/*
 * Maps the OK element carrying OFD address, port, client and two timer attributes. Attributes
 * equal to their DefaultValue are left out when written, and CLIENT travels as a plain integer.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    [Serializable]
    [XmlRoot(ElementName = "OK")]
    public class OfdSettings
    {
        [XmlAttribute(AttributeName = "OFD")]
        [DefaultValue("")]
        public string Address { get; set; }
        [XmlAttribute(AttributeName = "PORT")]
        [DefaultValue(-1)]
        public int Port { get; set; }
        [XmlIgnore]
        public EnumClientType Client { get; set; }
        /// <summary>
        /// Bridges Client to the integer CLIENT attribute; any integer is cast without a check, so
        /// undefined enum values survive a round trip.
        /// </summary>
        [XmlAttribute(AttributeName = "CLIENT")]
        public int ClientLegacy
        {
            get => (int)Client;
            set => Client = (EnumClientType)value;
        }
        [XmlAttribute(AttributeName = "TimerFN")]
        [DefaultValue(-1)]
        public int TimerFn { get; set; }
        [XmlAttribute(AttributeName = "TimerOFD")]
        [DefaultValue(-1)]
        public int TimerOfd { get; set; }
    }
}
