/*
 * Describes a packet holding a cashier element with only an action attribute, and the reply that
 * reports the cashier state. The reply's cashier element carries cash_number and logged attributes
 * plus text content, all read into the nested CashierResult.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML {
    [XmlRoot(ElementName = "packet")]
    public class CashierStateCommand {
        public CashierStateCommand() { }
        public CashierStateCommand(string action) {
            Cashier = new CashierState(action);
        }
        [XmlElement(ElementName = "cashier")]
        public CashierState Cashier { get; set; }
    }

    [Serializable]
    public class CashierState {
        public CashierState() { }
        public CashierState(string action) {
            CAction = action;
        }
        [XmlAttribute(AttributeName = "action")]
        public string CAction { get; set; }

        [XmlRoot(ElementName = "packet")]
        public class CashierStateResult : CommandResultBase {
            [XmlElement(ElementName = "cashier")]
            public CashierResult Cashier { get; set; }
        }

        /// <summary>
        /// This is a different type from CashierLogin.CashierResult despite the shared name,
        /// because each is nested in its own class.
        /// </summary>
        [Serializable]
        public class CashierResult {
            public CashierResult() { }
            public CashierResult(string cash_number, int logged ) {
                Cash_number = cash_number;
                Logged = logged;
            }
            [XmlAttribute(AttributeName = "cash_number")]
            public string Cash_number { get; set; }
            /// <summary>
            /// Logged is an int, so a non-numeric logged value in a reply makes deserialization
            /// throw.
            /// </summary>
            [XmlAttribute(AttributeName = "logged")]
            public int Logged { get; set; }
            /// <summary>
            /// Receives the cashier element's own text.
            /// </summary>
            [XmlText]
            public string Name { get; set; }
        }
    }
}
