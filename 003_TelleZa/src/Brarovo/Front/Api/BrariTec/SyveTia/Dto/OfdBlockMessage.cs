/*
 * Maps an OK element whose LENGTH and Ext attributes become integers and whose text content is
 * kept as one string.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    [Serializable]
    [XmlRoot(ElementName = "OK")]
    public class OfdBlockMessage
    {
        [XmlAttribute(AttributeName = "LENGTH")]
        public int Length { get; set; }
        [XmlAttribute(AttributeName="Ext")]
        public int Ext { get; set; }
        [XmlText]
        public string Text { get; set; }
    }
}
