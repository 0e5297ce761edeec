/*
 * Builds a <packet><control action="..."/></packet> request, with Control carrying the single
 * action attribute, and nests the reply type inside Control. OpenResult has no members, so the
 * reply maps only whether a control element came back, plus what CommandResultBase maps.
 */
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class OpenDrawerCommand
    {
        public OpenDrawerCommand()
        {
        }

        public OpenDrawerCommand(string action)
        {
            _control = new Control(action);
        }

        [XmlElement(ElementName = "control")]
        public Control _control { get; set; }
    }

    [System.Serializable]
    public class Control
    {
        public Control()
        {
        }

        public Control(string action)
        {
            _action = action;
        }

        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }

        /// <summary>
        /// Nested inside Control, so its name does not clash with the other OpenResult types in
        /// this namespace.
        /// </summary>
        [XmlRoot(ElementName = "packet")]
        public class OpenDrawerResult : CommandResultBase
        {

            [XmlElement(ElementName = "control")]
            public OpenResult _control { get; set; }
        }

        [System.Serializable]
        public class OpenResult
        {
            public OpenResult()
            {
            }
        }
    }
}
