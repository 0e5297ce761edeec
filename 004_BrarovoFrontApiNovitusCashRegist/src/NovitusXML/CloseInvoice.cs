/*
 * Describes the invoice element that a packet carries to close an invoice, with action, systemno,
 * checkout, cashier, total and buyer attributes, and the reply that reads an invoice element back.
 * CloseInvoiceCommand's constructor hands its arguments to CloseInvoice unchanged and in the same
 * order.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class CloseInvoiceCommand
    {
        public CloseInvoiceCommand() { }
        public CloseInvoiceCommand(string action, string systemno, int checkout, string cashier, decimal total, string buyer)
        {
            Invoice = new CloseInvoice(action, systemno, checkout, cashier, total, buyer);
        }
        [XmlElement(ElementName = "invoice")]
        public CloseInvoice Invoice { get; set; }
    }

    [Serializable]
    public class CloseInvoice
    {
        public CloseInvoice() { }
        public CloseInvoice(string action, string systemno, int checkout, string cashier, decimal total, string buyer)
        {
            _action = action;
            Systemno = systemno;
            Checkout = checkout;
            Cashier = cashier;
            Total = total;
            Buyer = buyer;
        }
        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }
        [XmlAttribute(AttributeName = "systemno")]
        public string Systemno { get; set; }
        /// <summary>
        /// Checkout is an int here, while CashRead sends its checkout attribute as a string.
        /// </summary>
        [XmlAttribute(AttributeName = "checkout")]
        public int Checkout { get; set; }
        [XmlAttribute(AttributeName = "cashier")]
        public string Cashier { get; set; }
        /// <summary>
        /// XmlSerializer writes decimals with invariant formatting and keeps their scale, so 12.50m
        /// becomes total="12.50" whatever the machine's locale.
        /// </summary>
        [XmlAttribute(AttributeName = "total")]
        public decimal Total { get; set; }
        [XmlAttribute(AttributeName = "buyer")]
        public string Buyer { get; set; }


        [XmlRoot(ElementName = "packet")]
        public class CloseInvoiceResult : CommandResultBase
        {
            [XmlElement(ElementName = "invoice")]
            public CloseResult Invoice { get; set; }
        }

        /// <summary>
        /// Has no members, so attributes on the reply's invoice element are not kept.
        /// </summary>
        [Serializable]
        public class CloseResult { }
    }
}
