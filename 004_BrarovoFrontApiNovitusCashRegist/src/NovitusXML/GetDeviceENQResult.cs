/*
 * Maps the enq child element of a packet reply onto XmlResponseENQData, and the root derives from
 * CommandResultBase.
 */
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetDeviceENQResult : CommandResultBase
    {
        [XmlElement(ElementName = "enq")]
        public XmlResponseENQData ENQ
        {
            get;
            set;
        }
    }
}
