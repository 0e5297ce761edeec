/*
 * Describes the packet for an info request and its reply. GetCheckoutCommand wraps an
 * XmlCheckoutData whose fourteen string properties become attributes of one info element.
 * GetCheckoutResult parses the reply's info element into XmlCheckoutResponseData, which has the
 * same fourteen attributes plus a list of ptu children and the element's text. Only the ptu values
 * are parsed as anything other than strings; they are read as decimals.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetCheckoutCommand
    {
        public GetCheckoutCommand() { }
        /// <summary>
        /// All fourteen parameters are strings passed by position, so swapping two arguments still
        /// compiles and swaps the attributes they fill.
        /// </summary>
        public GetCheckoutCommand(string action, string type, string lasterror, string isfiscal, string receiptopen, string lastreceipterror, string resetcount, string date, string receiptcount, string cash, string uniqueno, string lastreceipt, string lastinvoice, string lastprintout)
        {
            XmlCheckout = new XmlCheckoutData(action, type, lasterror, isfiscal, receiptopen, lastreceipterror, resetcount, date, receiptcount, cash, uniqueno, lastreceipt, lastinvoice, lastprintout);
        }

        [XmlElement(ElementName = "info")]
        public XmlCheckoutData XmlCheckout { get; set; }
    }

    /// <summary>
    /// Every attribute is a string, so values go out verbatim; null properties are left out of the
    /// element, so a request can carry only action by passing null for the rest.
    /// </summary>
    [Serializable]
    public class XmlCheckoutData
    {
        public XmlCheckoutData() { }
        /// <summary>
        /// Each parameter maps onto the property of the same name with a leading underscore, in
        /// declaration order.
        /// </summary>
        public XmlCheckoutData(string action, string type, string lasterror, string isfiscal, string receiptopen, string lastreceipterror, string resetcount, string date, string receiptcount, string cash, string uniqueno, string lastreceipt, string lastinvoice, string lastprintout)
        {
            _action = action;
            _type = type;
            _lasterror = lasterror;
            _isfiscal = isfiscal;
            _receiptopen = receiptopen;
            _lastreceipterror = lastreceipterror;
            _resetcount = resetcount;
            _date = date;
            _receiptcount = receiptcount;
            _cash = cash;
            _uniqueno = uniqueno;
            _lastreceipt = lastreceipt;
            _lastinvoice = lastinvoice;
            _lastprintout = lastprintout;

        }
        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }
        [XmlAttribute(AttributeName = "type")]
        public string _type { get; set; }
        [XmlAttribute(AttributeName = "lasterror")]
        public string _lasterror { get; set; }
        [XmlAttribute(AttributeName = "isfiscal")]
        public string _isfiscal { get; set; }
        [XmlAttribute(AttributeName = "receiptopen")]
        public string _receiptopen { get; set; }
        [XmlAttribute(AttributeName = "lastreceipterror")]
        public string _lastreceipterror { get; set; }
        [XmlAttribute(AttributeName = "resetcount")]
        public string _resetcount { get; set; }
        [XmlAttribute(AttributeName = "date")]
        public string _date { get; set; }
        [XmlAttribute(AttributeName = "receiptcount")]
        public string _receiptcount { get; set; }
        [XmlAttribute(AttributeName = "cash")]
        public string _cash { get; set; }
        [XmlAttribute(AttributeName = "uniqueno")]
        public string _uniqueno { get; set; }
        [XmlAttribute(AttributeName = "lastreceipt")]
        public string _lastreceipt { get; set; }
        [XmlAttribute(AttributeName = "lastinvoice")]
        public string _lastinvoice { get; set; }
        [XmlAttribute(AttributeName = "lastprintout")]
        public string _lastprintout { get; set; }
    }

    /// <summary>
    /// Declared at namespace level rather than nested like the other reply types, so it is
    /// referenced without a containing class.
    /// </summary>
    [XmlRoot(ElementName = "packet")]
    public class GetCheckoutResult : CommandResultBase
    {
        /// <summary>
        /// The reply's info element is read into the response type, not into the XmlCheckoutData
        /// used for the request.
        /// </summary>
        [XmlElement(ElementName = "info")]
        public XmlCheckoutResponseData XmlCheckoutData { get; set; }

    }

    [Serializable]
    public class XmlCheckoutResponseData
    {
        public XmlCheckoutResponseData() { }
        /// <summary>
        /// Stores xmlPtuData by reference rather than copying it.
        /// </summary>
        public XmlCheckoutResponseData(string action, string type, string lasterror, string isfiscal, string receiptopen, string lastreceipterror, string resetcount, string date, string receiptcount, string cash, string uniqueno, string lastreceipt, string lastinvoice, string lastprintout, List<XmlPtuData> xmlPtuData)
        {
            _action = action;
            _type = type;
            _lasterror = lasterror;
            _isfiscal = isfiscal;
            _receiptopen = receiptopen;
            _lastreceipterror = lastreceipterror;
            _resetcount = resetcount;
            _date = date;
            _receiptcount = receiptcount;
            _cash = cash;
            _uniqueno = uniqueno;
            _lastreceipt = lastreceipt;
            _lastinvoice = lastinvoice;
            _lastprintout = lastprintout;
            _ptuData = xmlPtuData;
        }
        /// <summary>
        /// These attributes stay strings when parsed, so flags and counters in the reply arrive as
        /// text and callers must convert them; a missing attribute leaves null.
        /// </summary>
        [XmlAttribute(AttributeName = "action")]
        public string _action { get; set; }
        [XmlAttribute(AttributeName = "type")]
        public string _type { get; set; }
        [XmlAttribute(AttributeName = "lasterror")]
        public string _lasterror { get; set; }
        [XmlAttribute(AttributeName = "isfiscal")]
        public string _isfiscal { get; set; }
        [XmlAttribute(AttributeName = "receiptopen")]
        public string _receiptopen { get; set; }
        [XmlAttribute(AttributeName = "lastreceipterror")]
        public string _lastreceipterror { get; set; }
        [XmlAttribute(AttributeName = "resetcount")]
        public string _resetcount { get; set; }
        [XmlAttribute(AttributeName = "date")]
        public string _date { get; set; }
        [XmlAttribute(AttributeName = "receiptcount")]
        public string _receiptcount { get; set; }
        [XmlAttribute(AttributeName = "cash")]
        public string _cash { get; set; }
        [XmlAttribute(AttributeName = "uniqueno")]
        public string _uniqueno { get; set; }
        [XmlAttribute(AttributeName = "lastreceipt")]
        public string _lastreceipt { get; set; }
        [XmlAttribute(AttributeName = "lastinvoice")]
        public string _lastinvoice { get; set; }
        [XmlAttribute(AttributeName = "lastprintout")]
        public string _lastprintout { get; set; }
        /// <summary>
        /// XmlElement on a list makes each entry a repeated ptu element directly under info, with
        /// no wrapper element; for example, two ptu children holding 23.00 and 8.00 give a two-item
        /// list in document order.
        /// </summary>
        [XmlElement(ElementName = "ptu")]
        public List<XmlPtuData> _ptuData { get; set; }

        /// <summary>
        /// Collects any text placed directly inside the info element, between its children.
        /// </summary>
        [XmlText]
        public string Text { get; set; }

        /// <summary>
        /// Nested, so outside code refers to it as XmlCheckoutResponseData.XmlPtuData.
        /// </summary>
        [Serializable]
        public class XmlPtuData
        {
            public XmlPtuData() { }

            public XmlPtuData(string ptuName, decimal ptuValue)
            {
                _ptuName = ptuName;
                _ptuValue = ptuValue;
            }

            /// <summary>
            /// The name attribute tells the entries apart; its values are taken as given.
            /// </summary>
            [XmlAttribute(AttributeName = "name")]
            public string _ptuName { get; set; }
            /// <summary>
            /// Parsed as an invariant-culture decimal, so "23.00" reads as 23.00m, but "23,00" or
            /// empty text makes deserialization throw.
            /// </summary>
            [XmlText]
            public decimal _ptuValue { get; set; }
        }
    }
}
