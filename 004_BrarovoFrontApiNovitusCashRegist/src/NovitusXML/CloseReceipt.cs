/*
 * Describes the packet that closes a receipt: a receipt element with action, systemno, checkout,
 * cashier, total, charge, nip and transaction_id attributes, plus an optional NonFiscalLine child.
 * CloseReceiptCommand passes its nine arguments unchanged to CloseReceipt, which keeps the
 * NonFiscalLine reference it is given. CloseReceipt.CloseReceiptResult reads the reply packet.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class CloseReceiptCommand
    {
        public CloseReceiptCommand() { }
        public CloseReceiptCommand(string action, string systemno, int checkout, string cashier, decimal total, string charge, string nip, string transaction_id, NonFiscalLine nonfiscalLine)
        {
            Receipt = new CloseReceipt(action, systemno, checkout, cashier, total, charge, nip, transaction_id, nonfiscalLine);
        }
        [XmlElement(ElementName = "receipt")]
        public CloseReceipt Receipt { get; set; }

    }

    [Serializable]
    public class NonFiscalLine
    {
        public NonFiscalLine() { }
        /// <summary>
        /// A null argument yields an object with every field null; otherwise Type, Id, Value and
        /// TextLine are copied, and Text keeps its default null.
        /// </summary>
        public NonFiscalLine(NonFiscalLine nonFilscalLine)
        {
            Type = nonFilscalLine == null ? null : nonFilscalLine.Type;
            Id = nonFilscalLine == null ? null : nonFilscalLine.Id;
            Value = nonFilscalLine == null ? null : nonFilscalLine.Value;
            TextLine = nonFilscalLine == null ? null : nonFilscalLine.TextLine;
        }
        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }

        /// <summary>
        /// TextLine becomes a child line element, whereas Text below is the element's own text
        /// content.
        /// </summary>
        [XmlElement(ElementName = "line")]
        public string TextLine { get; set; }

        [XmlText]
        public string Text { get; set; }
    }

    [Serializable]
    public class CloseReceipt
    {
        public CloseReceipt() { }
        public CloseReceipt(string action, string systemno, int checkout, string cashier, decimal total, string charge, string nip, string transaction_id, NonFiscalLine nonfiscalLine)
        {
            _action = action;
            Systemno = systemno;
            Checkout = checkout;
            Cashier = cashier;
            Total = total;
            Charge = charge;
            Nip = nip;
            Transaction_id = transaction_id;
            // Stores the caller's object itself, so changes made to it before serializing show up
            // in the output.
            Line = nonfiscalLine;
        }
        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }
        [XmlAttribute(AttributeName = "systemno")]
        public string Systemno { get; set; }
        [XmlAttribute(AttributeName = "checkout")]
        public int Checkout { get; set; }
        [XmlAttribute(AttributeName = "cashier")]
        public string Cashier { get; set; }
        [XmlAttribute(AttributeName = "total")]
        public decimal Total { get; set; }
        [XmlAttribute(AttributeName = "charge")]
        public string Charge { get; set; }
        /// <summary>
        /// Charge and Nip are strings and are written exactly as passed; a null value leaves the
        /// attribute out.
        /// </summary>
        [XmlAttribute(AttributeName = "nip")]
        public string Nip { get; set; }
        [XmlAttribute(AttributeName = "transaction_id")]
        public string Transaction_id { get; set; }
        /// <summary>
        /// With no XmlElement attribute, XmlSerializer names this child after the property, Line;
        /// when it is null, no element is written.
        /// </summary>
        public NonFiscalLine Line { get; set; }

        [XmlRoot(ElementName = "packet")]
        public class CloseReceiptResult : CommandResultBase
        {
            [XmlElement(ElementName = "receipt")]
            public CloseResult _receipt { get; set; }
        }

        /// <summary>
        /// Separate from CloseInvoice.CloseResult; with no members it keeps nothing from the
        /// reply's receipt element.
        /// </summary>
        [Serializable]
        public class CloseResult { }
    }
}
