/*
 * Builds a cash packet, <packet><cash action value checkout cashier/></packet>, from a string
 * action, a decimal amount and two strings. Cash holds the four attributes and nests the reply
 * type, whose empty CashResult records only that a cash element came back.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class PayInCommand
    {

        public PayInCommand()
        {
        }

        public PayInCommand(string action, Decimal value, string checkout, string cashier)
        {
            _cash = new Cash(action, value, checkout, cashier);
        }
        [XmlElement(ElementName = "cash")]
        public Cash _cash { get; set; }
    }

    [System.Serializable]
    public class Cash
    {
        public Cash()
        {
        }

        public Cash(string action, Decimal value, string checkout, string cashier)
        {
            _action = action;
            _value = value;
            _checkout = checkout;
            _cashier = cashier;
        }

        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }

        /// <summary>
        /// XmlSerializer writes a decimal with the invariant culture and keeps its scale, so 12.50m
        /// becomes value="12.50" whatever the machine's locale; as a value type it is always
        /// written, as 0 when not set.
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public Decimal _value { get; set; }

        /// <summary>
        /// checkout and cashier are strings, so a null one is omitted from the cash element.
        /// </summary>
        [XmlAttribute(AttributeName = "checkout")]
        public string _checkout { get; set; }

        [XmlAttribute(AttributeName = "cashier")]
        public string _cashier { get; set; }

        [XmlRoot(ElementName = "packet")]
        public class PayInResult : CommandResultBase
        {
            [XmlElement(ElementName = "cash")]
            public CashResult _cash { get; set; }
        }

        [System.Serializable]
        public class CashResult
        {
            public CashResult()
            {
            }
        }
    }
}
