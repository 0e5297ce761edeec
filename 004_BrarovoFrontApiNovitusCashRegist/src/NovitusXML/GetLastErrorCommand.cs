/*
 * Builds the request packet <packet><error action="..." value="..."/></packet>: the outer class
 * only wraps a GetError, whose two properties become attributes of the error element.
 */
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetLastErrorCommand
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one leaves Error null, so
        /// no error element is written.
        /// </summary>
        public GetLastErrorCommand()
        {
        }

        public GetLastErrorCommand(string action, int value)
        {
            Error = new GetError(action, value);
        }

        [XmlElement(ElementName = "error")]
        public GetError Error { get; set; }
    }

    [System.Serializable]
    public class GetError
    {
        public GetError()
        {
        }

        public GetError(string action, int value)
        {
            EAction = action;
            // Value is an int, so it is always written, as 0 when not set.
            Value = value;
        }

        [XmlAttribute(AttributeName = "action")]
        public string EAction { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public int Value { get; set; }
    }
}
