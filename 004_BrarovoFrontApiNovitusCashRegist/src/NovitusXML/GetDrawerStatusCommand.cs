/*
 * Carries the drawer info exchange. GetDrawerStatusCommand writes a packet with an info element
 * that has an action attribute. GetDrawerStatusResult reads the info element of the reply into
 * DrawerStatus, which holds action and state as strings. Both reply types are nested inside
 * DrawerAction, so outside code names them DrawerAction.GetDrawerStatusResult and
 * DrawerAction.DrawerStatus.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetDrawerStatusCommand
    {
        public GetDrawerStatusCommand()
        {
        }

        public GetDrawerStatusCommand(string action)
        {
            _status = new DrawerAction(action);
        }

        [XmlElement(ElementName = "info")]
        public DrawerAction _status
        {
            get;
            set;
        }
    }

    [Serializable]
    public class DrawerAction
    {
        public DrawerAction()
        {
        }

        public DrawerAction(string action)
        {
            _action = action;
        }

        [XmlAttribute(AttributeName = "action")]
        public string _action
        {
            get;
            set;
        }

        /// <summary>
        /// Nesting does not change the XML: the root is still packet, and the info element maps by
        /// its element name, not by the enclosing class.
        /// </summary>
        [XmlRoot(ElementName = "packet")]
        public class GetDrawerStatusResult : CommandResultBase
        {
            [XmlElement(ElementName = "info")]
            public DrawerStatus _drawerStatus
            {
                get;
                set;
            }
        }

        [Serializable]
        public class DrawerStatus
        {
            public DrawerStatus()
            {
            }

            public DrawerStatus(string action, string state)
            {
                _action = action;
                _state = state;
            }

            [XmlAttribute(AttributeName = "action")]
            public string _action
            {
                get;
                set;
            }

            /// <summary>
            /// The state attribute is read as text, and this class checks no set of allowed values.
            /// </summary>
            [XmlAttribute(AttributeName = "state")]
            public string _state
            {
                get;
                set;
            }
        }
    }
}
