/*
 * Builds a <packet><receipt action="..." mode="..."/></packet> request through Receipt, whose two
 * string attributes come straight from the constructor. The nested OpenReceiptResult maps the
 * reply's receipt element onto an empty OpenResult, so only its presence is read, alongside what
 * CommandResultBase maps.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class OpenReceiptCommand
    {

        public OpenReceiptCommand()
        {
        }

        public OpenReceiptCommand(string action, string mode)
        {
            _receipt = new Receipt(action, mode);
        }
        [XmlElement(ElementName = "receipt")]
        public Receipt _receipt { get; set; }
    }

    [System.Serializable]
    public class Receipt
    {
        public Receipt()
        {
        }

        public Receipt(string action, string mode)
        {
            _action = action;
            _mode = mode;
        }

        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }

        /// <summary>
        /// A null mode is left out of the receipt element rather than written empty.
        /// </summary>
        [XmlAttribute(AttributeName = "mode")]
        public string _mode { get; set; }

        [XmlRoot(ElementName = "packet")]
        public class OpenReceiptResult : CommandResultBase
        {
            [XmlElement(ElementName = "receipt")]
            public OpenResult _receipt { get; set; }
        }

        /// <summary>
        /// Nested in Receipt, which keeps it apart from the OpenResult types nested in Control and
        /// InvoiceData.
        /// </summary>
        [System.Serializable]
        public class OpenResult
        {
            public OpenResult()
            {
            }
        }
    }
}
