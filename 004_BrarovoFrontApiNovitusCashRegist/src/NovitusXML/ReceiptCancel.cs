/*
 * Describes the packet that cancels a receipt, a receipt element with one action attribute, and
 * the reply read back from the same packet shape.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML {
    [XmlRoot(ElementName = "packet")]
    public class CancelReceiptCommand {
        public CancelReceiptCommand() { }
        /// <summary>
        /// The parameterless constructor leaves Receipt null, and the packet is then written
        /// without a receipt element.
        /// </summary>
        public CancelReceiptCommand(string action) {
            Receipt = new ReceiptCancel(action);
        }
        [XmlElement(ElementName = "receipt")]
        public ReceiptCancel Receipt { get; set; }
    }

    [Serializable]
    public class ReceiptCancel {
        public ReceiptCancel() { }
        public ReceiptCancel(string action) {
            _Action = action;
        }
        [XmlAttribute(AttributeName = "action")]
        public string _Action { get; set; }

        [XmlRoot(ElementName = "packet")]
        public class CancelReceiptResult : CommandResultBase {
            [XmlElement(ElementName = "receipt")]
            public CancelResult Receipt { get; set; }
        }

        /// <summary>
        /// Separate from InvoiceCancel.CancelResult; with no members it keeps nothing from the
        /// reply's receipt element.
        /// </summary>
        [Serializable]
        public class CancelResult { }
    }
}
