/*
 * Holds the action attribute for cancelling an invoice, with a nested reply type that reads a
 * packet's invoice element into the empty CancelResult.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML {
    /// <summary>
    /// Has no XmlRoot, so serializing it directly produces a root element named InvoiceCancel.
    /// </summary>
    [Serializable]
    public class InvoiceCancel {
        public InvoiceCancel() { }
        public InvoiceCancel(string action) {
            _Action = action;
        }
        [XmlAttribute(AttributeName = "action")]
        public string _Action { get; set; }

        [XmlRoot(ElementName = "packet")]
        public class CancelInvoiceResult : CommandResultBase {
            [XmlElement(ElementName = "invoice")]
            public CancelResult Invoice { get; set; }
        }

        [Serializable]
        public class CancelResult { }
    }
}
