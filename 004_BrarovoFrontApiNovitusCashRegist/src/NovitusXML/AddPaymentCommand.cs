using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    /// <summary>
    /// The printer's payment forms. The member names match RegisterPaymentType, whose names the
    /// payment settings carry; the XML text is the lower-case name.
    /// </summary>
    public enum PaymentType
    {
        [XmlEnum(Name = "card")]
        Card,

        [XmlEnum(Name = "cheque")]
        Cheque,

        [XmlEnum(Name = "voucher")]
        Voucher,

        [XmlEnum(Name = "credit")]
        Credit,

        [XmlEnum(Name = "transfer")]
        Transfer,

        [XmlEnum(Name = "account")]
        Account,

        [XmlEnum(Name = "foreign")]
        Foreign,

        [XmlEnum(Name = "cash")]
        Cash,

        [XmlEnum(Name = "mobile")]
        Mobile,

        [XmlEnum(Name = "token")]
        Token
    }

    /// <summary>
    /// Serializes as &lt;packet&gt;&lt;payment type=".." action=".." value=".." mode=".."
    /// name=".."/&gt;&lt;/packet&gt;. "type" must stay the first attribute: the worker recognises
    /// the command by "&lt;payment type" and reads no reply for it.
    /// </summary>
    [XmlRoot(ElementName = "packet")]
    public class AddPaymentCommand
    {
        public AddPaymentCommand()
        {
        }

        public AddPaymentCommand(PaymentType type, PaymentAction action, decimal value, string mode, string name)
        {
            _payment = new Payment(type, action, value, mode, name);
        }

        [XmlElement(ElementName = "payment")]
        public Payment _payment { get; set; }
    }

    [Serializable]
    public class Payment
    {
        public Payment()
        {
        }

        public Payment(PaymentType type, PaymentAction action, decimal value, string mode, string name)
        {
            _type = type;
            _action = action;
            _value = value;
            _mode = mode;
            _name = name;
        }

        [XmlAttribute(AttributeName = "type")]
        public PaymentType _type { get; set; }

        [XmlAttribute(AttributeName = "action")]
        public PaymentAction _action { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public decimal _value { get; set; }

        [XmlAttribute(AttributeName = "mode")]
        public string _mode { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string _name { get; set; }

        /// <summary>
        /// Reply counterpart; only the presence of a payment element is kept.
        /// </summary>
        [XmlRoot(ElementName = "packet")]
        public class AddPaymentResult : CommandResultBase
        {
            [XmlElement(ElementName = "payment")]
            public PaymentResult _payment { get; set; }
        }

        [Serializable]
        public class PaymentResult
        {
        }
    }
}
