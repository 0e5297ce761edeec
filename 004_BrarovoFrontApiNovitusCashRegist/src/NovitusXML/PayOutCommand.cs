/*
 * Mirrors the pay-in packet with its own types: CashOut writes the same four attributes on a cash
 * element, and the nested PayOutResult and CashOutResult read the reply. The static import lets
 * those nested types be named without the CashOut prefix.
 */
using System;
using System.Xml.Serialization;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.CashOut;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class PayOutCommand
    {

        public PayOutCommand()
        {
        }

        public PayOutCommand(string action, Decimal value, string checkout, string cashier)
        {
            _cash = new CashOut(action, value, checkout, cashier);
        }
        [XmlElement(ElementName = "cash")]
        public CashOut _cash { get; set; }
    }

    [System.Serializable]
    public class CashOut
    {

        public CashOut()
        {
        }

        /// <summary>
        /// Takes the same four values in the same order as Cash; the two classes are separate, so a
        /// change to one is not reflected in the other.
        /// </summary>
        public CashOut(string action, Decimal value, string checkout, string cashier)
        {
            _action = action;
            _value = value;
            _checkout = checkout;
            _cashier = cashier;
        }

        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }

        /// <summary>
        /// Written in invariant form, so 5m becomes "5" and 5.00m becomes "5.00"; it is present
        /// even when zero.
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public Decimal _value { get; set; }

        [XmlAttribute(AttributeName = "checkout")]
        public string _checkout { get; set; }

        [XmlAttribute(AttributeName = "cashier")]
        public string _cashier { get; set; }

        [XmlRoot(ElementName = "packet")]
        public class PayOutResult : CommandResultBase
        {
            [XmlElement(ElementName = "cash")]
            public CashOutResult _cash { get; set; }
        }

        /// <summary>
        /// No members, so only the presence of the reply's cash element is mapped.
        /// </summary>
        [System.Serializable]
        public class CashOutResult
        {
            public CashOutResult()
            {
            }
        }
    }
}
