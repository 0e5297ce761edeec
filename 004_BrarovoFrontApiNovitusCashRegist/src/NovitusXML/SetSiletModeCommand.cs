/*
 * Builds <packet><error action="..." value="..."/></packet> through ErrorMode and reads the reply
 * through the nested SetSiletnModeResult, whose empty SetSiletntModeData records only that an
 * error element came back.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class SetSiletnModeCommand
    {

        public SetSiletnModeCommand()
        {
        }

        public SetSiletnModeCommand(string action, string value)
        {
            _error = new ErrorMode(action, value);
        }

        [XmlElement(ElementName = "error")]
        public ErrorMode _error { get; set; }
    }

    [System.Serializable]
    public class ErrorMode
    {

        public ErrorMode()
        {
        }

        public ErrorMode(string action, string value)
        {
            _action = action;
            _value = value;
        }

        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }

        /// <summary>
        /// Unlike GetError, value here is a string, so it is written exactly as supplied and
        /// omitted when null.
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public string _value { get; set; }

        /// <summary>
        /// Nested in ErrorMode, so this result's error element maps to a type distinct from
        /// ErrorResult in GetLastErrorResult.
        /// </summary>
        [XmlRoot(ElementName = "packet")]
        public class SetSiletnModeResult : CommandResultBase
        {

            [XmlElement(ElementName = "error")]
            public SetSiletntModeData _error { get; set; }
        }

        [System.Serializable]
        public class SetSiletntModeData
        {
            public SetSiletntModeData()
            {
            }
        }

    }
}
