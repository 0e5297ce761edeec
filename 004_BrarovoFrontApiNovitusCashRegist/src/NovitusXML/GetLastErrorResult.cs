/*
 * Maps a reply shaped as <packet><error action="..." value="..."/></packet>: GetLastErrorResult
 * adds the error element to whatever CommandResultBase maps, and ErrorResult holds its two
 * attributes.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetLastErrorResult : CommandResultBase
    {

        [XmlElement(ElementName = "error")]
        public ErrorResult LastError { get; set; }

        public GetLastErrorResult()
        {
        }
    }

    [System.Serializable]
    public class ErrorResult
    {
        public ErrorResult()
        {
        }

        public ErrorResult(string action, string value)
        {
            ResAction = action;
            ResValue = value;
        }

        /// <summary>
        /// Both attributes are strings, so any text in value, numeric or not, is read without a
        /// parse failure.
        /// </summary>
        [XmlAttribute(AttributeName = "action")]
        public string ResAction { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public string ResValue { get; set; }
    }
}
