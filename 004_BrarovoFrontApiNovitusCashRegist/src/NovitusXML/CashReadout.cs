/*
 * Describes the XML for a cash request and its reply: CashReadCommand becomes a packet root
 * holding one cash element whose action, checkout and cashier attributes come from CashRead. The
 * parameterless constructors let XmlSerializer create the objects.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class CashReadCommand
    {
        public CashReadCommand() { }
        public CashReadCommand(string action, string checkout, string cashier)
        {
            // After the parameterless constructor, _cash stays null, and XmlSerializer then writes
            // no cash element.
            _cash = new CashRead(action, checkout, cashier);
        }
        [XmlElement(ElementName = "cash")]
        public CashRead _cash { get; set; }
    }

    [Serializable]
    public class CashRead
    {
        public CashRead() { }
        public CashRead(string action, string checkout, string cashier)
        {
            _action = action;
            _checkout = checkout;
            _cashier = cashier;
        }
        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }
        [XmlAttribute(AttributeName = "checkout")]
        public string _checkout { get; set; }
        [XmlAttribute(AttributeName = "cashier")]
        public string _cashier { get; set; }


        /// <summary>
        /// Declares no members, so a parsed reply holds only the packet attribute from the base
        /// class.
        /// </summary>
        [XmlRoot(ElementName = "packet")]
        public class CashReadResult : CommandResultBase
        {

        }

        [Serializable]
        public class CashResult { }
    }
}
