/*
 * Describes the cashier element sent inside a packet root, with action, number and name
 * attributes, and the reply type that reads the packet back. The command's constructor builds the
 * inner CashierLogin, and the parameterless constructors let XmlSerializer create the objects.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML {
    [XmlRoot(ElementName = "packet")]
    public class CashierLoginCommand {
        public CashierLoginCommand() { }
        public CashierLoginCommand(string action, int number, string name) {
            Cashier = new CashierLogin(action, number, name);
        }
        [XmlElement(ElementName = "cashier")]
        public CashierLogin Cashier { get; set; }
    }

    [Serializable]
    public class CashierLogin {
        public CashierLogin() { }
        public CashierLogin(string action, int number, string name) {
            CAction = action;
            Number = number;
            Name = name;
        }
        [XmlAttribute(AttributeName = "action")]
        public string CAction { get; set; }
        /// <summary>
        /// Number is an int, so it is written as plain digits; for example, 3 becomes number="3".
        /// </summary>
        [XmlAttribute(AttributeName = "number")]
        public int Number { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The reply's cashier element maps to the empty CashierResult, so its attributes are
        /// ignored when the reply is parsed.
        /// </summary>
        [XmlRoot(ElementName = "packet")]
        public class CashierLoginResult : CommandResultBase {
            [XmlElement(ElementName = "cashier")]
            public CashierResult Cashier { get; set; }
        }

        [Serializable]
        public class CashierResult { }
    }
}
