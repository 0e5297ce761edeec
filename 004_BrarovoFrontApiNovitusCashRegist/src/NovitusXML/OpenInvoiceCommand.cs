/*
 * Builds an invoice packet, <packet><invoice ...><customer>...</customer><option
 * id="..."/></invoice></packet>. OpenInvoiceCommand takes eighteen strings plus a CustomerData and
 * an OptionData and passes them positionally to InvoiceData. InvoiceData stores each string as an
 * attribute of the invoice element and the two objects as child elements. The reply type,
 * OpenInvoiceResult, is nested in InvoiceData and maps only the presence of the invoice element,
 * besides what CommandResultBase maps.
 */
using System;
using System.Xml.Serialization;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.InvoiceData;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class OpenInvoiceCommand
    {
        public OpenInvoiceCommand()
        {
        }
        public OpenInvoiceCommand(string invoicetype, string action, string invoicenumber, string nip, string description, string paymentName, string paymentDate,
            string recipient, string issuer, string copies, string margins, string signArea, string customerNameOptions, string sellerNameOptions, string paidLabel,
            string sellDate, string byuerLabel, string additionalInfo, CustomerData customerData, OptionData optionData)
        {
            // All eighteen leading arguments are strings, so their order here must match
            // InvoiceData's parameter list exactly; swapping two still compiles but puts the
            // values into the wrong attributes.
            Invoice = new InvoiceData(invoicetype, action, invoicenumber, nip, description, paymentName, paymentDate, recipient, issuer, copies, margins, signArea,
                customerNameOptions, sellerNameOptions, paidLabel, sellDate, byuerLabel, additionalInfo, customerData, optionData);
        }

        [XmlElement(ElementName = "invoice")]
        public InvoiceData Invoice { get; set; }
    }

    [System.Serializable]
    public class InvoiceData
    {

        public InvoiceData()
        {

        }

        public InvoiceData(string invoicetype, string action, string invoicenumber, string nip, string description, string paymentName, string paymentDate,
            string recipient, string issuer, string copies, string margins, string signArea, string customerNameOptions, string sellerNameOptions, string paidLabel,
            string sellDate, string buyerLabel, string additionalInfo, CustomerData customerData, OptionData optionData)
        {
            // Each argument is stored as given; a null string is left out of the invoice element,
            // while an empty string is written as an empty attribute.
            this.InvoiceType = invoicetype;
            this.InvoiceAction = action;
            this.InvoiceNumber = invoicenumber;
            this.Nip = nip;
            this.Description = description;
            this.PaymentName = paymentName;
            this.PaymentDate = paymentDate;
            this.Recipient = recipient;
            this.Issuer = issuer;
            // Copies and Margins are strings, so they are written exactly as the caller formatted
            // them, with no numeric check.
            this.Copies = copies;
            this.Margins = margins;
            this.SignArea = signArea;
            this.CustomerNameOptions = customerNameOptions;
            this.SellerNameOptions = sellerNameOptions;
            this.PaidLabel = paidLabel;
            this.SellDate = sellDate;
            this.BuyerLabel = buyerLabel;
            this.AdditionalInfo = additionalInfo;
            this.Customer = customerData;
            this.Option = optionData;
        }

        [XmlAttribute(AttributeName = "invoicetype")]
        public string InvoiceType { get; set; }

        [XmlAttribute(AttributeName = "action")]
        public string InvoiceAction { get; set; }

        [XmlAttribute(AttributeName = "number")]
        public string InvoiceNumber { get; set; }

        [XmlAttribute(AttributeName = "nip")]
        public string Nip { get; set;}

        [XmlAttribute(AttributeName = "description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "paymentname")]
        public string PaymentName { get; set; }

        [XmlAttribute(AttributeName = "paymentdate")]
        public string PaymentDate { get; set; }

        [XmlAttribute(AttributeName = "recipient")]
        public string Recipient { get; set; }

        [XmlAttribute(AttributeName = "issuer")]
        public string Issuer { get; set; }

        [XmlAttribute(AttributeName = "copies")]
        public string Copies { get; set; }

        [XmlAttribute(AttributeName = "margins")]
        public string Margins { get; set; }

        [XmlAttribute(AttributeName = "signarea")]
        public string SignArea { get; set; }

        [XmlAttribute(AttributeName = "customernameoptions")]
        public string CustomerNameOptions { get; set; }

        [XmlAttribute(AttributeName = "sellernameoptions")]
        public string SellerNameOptions { get; set; }

        [XmlAttribute(AttributeName = "paidlabel")]
        public string PaidLabel { get; set; }

        [XmlAttribute(AttributeName = "selldate")]
        public string SellDate { get; set; }

        [XmlAttribute(AttributeName = "buyerlabel")]
        public string BuyerLabel { get; set; }

        [XmlAttribute(AttributeName = "additionalinfo")]
        public string AdditionalInfo { get; set; }

        /// <summary>
        /// Child elements are written after all attributes, customer before option in declaration
        /// order; a null Customer or Option writes no element.
        /// </summary>
        [XmlElement(ElementName = "customer")]
        public CustomerData Customer { get; set; }

        [XmlElement(ElementName = "option")]
        public OptionData Option { get; set; }

        [System.Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            /// <summary>
            /// Copy constructor that takes only the id; a null source gives an OptionData with a
            /// null id, which writes a bare &lt;option/&gt;.
            /// </summary>
            public OptionData(InvoiceData.OptionData optionData)
            {
                this.OptionId = optionData == null ? null : optionData.OptionId;
            }

            [XmlAttribute(AttributeName = "id")]
            public string OptionId { get; set; }
        }

        [System.Serializable]
        public class CustomerData
        {
            public CustomerData()
            {
            }

            /// <summary>
            /// Copies the text of another customer element, or leaves it null when the source is
            /// null, giving an empty customer element.
            /// </summary>
            public CustomerData(InvoiceData.CustomerData customerData)
            {
                this.CustomerText = customerData == null ? null : customerData.CustomerText;
            }

            /// <summary>
            /// The customer's text is the element's content rather than an attribute; for example,
            /// CustomerText "ABC" becomes &lt;customer&gt;ABC&lt;/customer&gt;.
            /// </summary>
            [XmlText]
            public string CustomerText { get; set; }
        }

        /// <summary>
        /// OpenResult has no members, so attributes of the returned invoice element are not mapped;
        /// only whether the element is present is recorded.
        /// </summary>
        [XmlRoot(ElementName = "packet")]
        public class OpenInvoiceResult : CommandResultBase
        {
            [XmlElement(ElementName = "invoice")]
            public OpenResult Invoice { get; set; }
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
