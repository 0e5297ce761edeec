/*
 * Builds a report request, <packet><report type from to checkout cashier kind/></packet>.
 * PeriodicReportCommand forwards its six arguments to PeriodicalReport, whose properties each
 * become one attribute of the report element. The nested PeriodicReportResult maps the reply's
 * report element onto an empty PeriodicReportData, so only its presence is read besides what
 * CommandResultBase maps.
 */
using System;
using System.Linq;
using System.Xml.Serialization;


namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class PeriodicReportCommand
    {

        public PeriodicReportCommand()
        {
        }

        public PeriodicReportCommand(string type, string from, string to, int checkout, string cashier, ReportKind kind)
        {
            ReportRequest = new PeriodicalReport(type, from, to, checkout, cashier, kind);
        }

        [XmlElement(ElementName = "report")]
        public PeriodicalReport ReportRequest { get; set; }
    }

    [System.Serializable]
    public class PeriodicalReport
    {
        public PeriodicalReport()
        {
        }

        public PeriodicalReport(string type, string from, string to, int checkout, string cashier, ReportKind kind)
        {
            ReportType = type;
            // from and to are strings written as given, so the caller decides their format.
            FromDate = from;
            ToDate = to;
            CheckOut = checkout;
            Cashier = cashier;
            Kind = kind;
        }

        [XmlAttribute(AttributeName = "type")]
        public string ReportType { get; set; }

        [XmlAttribute(AttributeName = "from")]
        public string FromDate { get; set; }

        [XmlAttribute(AttributeName = "to")]
        public string ToDate { get; set; }

        /// <summary>
        /// An int, so checkout is always written, as 0 when not set, unlike the string attributes,
        /// which are dropped when null.
        /// </summary>
        [XmlAttribute(AttributeName = "checkout")]
        public int CheckOut { get; set; }

        [XmlAttribute(AttributeName = "cashier")]
        public string Cashier { get; set; }

        /// <summary>
        /// XmlSerializer writes the enum value in its text form: the member name, or the member's
        /// XmlEnum name when one is declared.
        /// </summary>
        [XmlAttribute(AttributeName = "kind")]
        public ReportKind Kind { get; set; }

        [XmlRoot(ElementName = "packet")]
        public class PeriodicReportResult : CommandResultBase
        {

            [XmlElement(ElementName = "report")]
            public PeriodicReportData _report { get; set; }
        }

        [System.Serializable]
        public class PeriodicReportData
        {
            public PeriodicReportData()
            {
            }
        }

    }
}
