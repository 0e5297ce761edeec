/*
 * Maps an OK element with integer Ext, NeedUpdate and D7 attributes, DATE and Time kept as
 * unparsed strings, and a URL child element whose text lands in OkpKeyStatusUrl.Text.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    [Serializable]
    [XmlRoot(ElementName = "OK")]
    public class OkpKeyStatus
    {
        [XmlAttribute(AttributeName = "Ext")]
        public int Ext { get; set; }
        [XmlAttribute(AttributeName = "NeedUpdate")]
        public int NeedUpdate { get; set; }
        [XmlAttribute(AttributeName = "D7")]
        public int D7 { get; set; }
        [XmlAttribute(AttributeName = "DATE")]
        public string Date { get; set; }
        [XmlAttribute(AttributeName = "Time")]
        public string Time { get; set; }
        /// <summary>
        /// Stays null when the element carries no URL child.
        /// </summary>
        [XmlElement(ElementName = "URL")]
        public OkpKeyStatusUrl Url { get; set; }
    }

    [Serializable]
    public class OkpKeyStatusUrl
    {
        [XmlText]
        public string Text { get; set; }
    }

}
