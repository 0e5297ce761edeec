/*
 * Holds four status values, fiscal, lastcommanderror, intransaction and lasttransactioncorrect, as
 * attributes of one element. It carries no XmlRoot, so if serialized on its own its root element
 * would be named after the class rather than packet.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [System.Serializable]
    public class XmlResponseENQData
    {

        public XmlResponseENQData()
        {
        }

        public XmlResponseENQData(string fiscal, string lastcommanderror, string intransaction, string lasttransactioncorrect)
        {
            Fiscal = fiscal;
            LastCommandError = lastcommanderror;
            InTransaction = intransaction;
            LastTransactionCorrect = lasttransactioncorrect;
        }

        /// <summary>
        /// All four are strings, so the raw text is kept and any conversion to flags is left to the
        /// code that reads them.
        /// </summary>
        [XmlAttribute(AttributeName = "fiscal")]
        public string Fiscal { get; set; }

        [XmlAttribute(AttributeName = "lastcommanderror")]
        public string LastCommandError { get; set; }

        [XmlAttribute(AttributeName = "intransaction")]
        public string InTransaction { get; set; }

        [XmlAttribute(AttributeName = "lasttransactioncorrect")]
        public string LastTransactionCorrect { get; set; }
    }
}
