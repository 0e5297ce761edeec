/*
 * Describes the packet that asks for a report, a report element with type and date attributes, and
 * the reply that reads a report element back into the empty DailyReportData.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class DailyReportCommand
    {
        public DailyReportCommand() { }
        public DailyReportCommand(string type, string date)
        {
            _report = new Report(type, date);
        }
        [XmlElement(ElementName = "report")]
        public Report _report { get; set; }
    }

    [Serializable]
    public class Report
    {
        public Report() { }
        /// <summary>
        /// Both values are strings written as given; no date format is applied here.
        /// </summary>
        public Report(string type, string date)
        {
            _type = type;
            _date = date;
        }
        [XmlAttribute(AttributeName = "type")]
        public string _type { get; set; }
        [XmlAttribute(AttributeName = "date")]
        public string _date { get; set; }

        [XmlRoot(ElementName = "packet")]
        public class DailyReportResult : CommandResultBase
        {
            [XmlElement(ElementName = "report")]
            public DailyReportData _report { get; set; }
        }

        /// <summary>
        /// Has no members, so any content of the reply's report element is dropped on parsing.
        /// </summary>
        [Serializable]
        public class DailyReportData { }
    }
}
