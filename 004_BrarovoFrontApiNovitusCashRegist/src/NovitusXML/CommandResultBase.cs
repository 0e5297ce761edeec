/*
 * Shared base for reply packets: a packet attribute and an overridable Preformat hook, which here
 * returns the XML unchanged.
 */
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML {
    using System.Xml.Serialization;

    public class CommandResultBase {
        [XmlAttribute(AttributeName = "packet")]
        public string XmlPacket { get; set; }

        public virtual string Preformat(string xml) {
            return xml;
        }
    }
}
