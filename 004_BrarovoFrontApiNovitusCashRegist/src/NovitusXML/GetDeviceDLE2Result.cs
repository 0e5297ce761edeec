/*
 * Reads the device's reply to the dle2 request: XmlSerializer maps the packet root to
 * GetDeviceDLE2Result, which derives from CommandResultBase, and maps the dle2 child into
 * DLE2Response. Each status flag and counter in DLE2Response is bound to one attribute and kept as
 * an unparsed string. An attribute missing from the reply leaves its property null, and callers
 * convert the values themselves.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class GetDeviceDLE2Result : CommandResultBase
    {
        /// <summary>
        /// Bound to an element named dle2, as the request. The property stays null when the reply
        /// has no such element.
        /// </summary>
        [XmlElement(ElementName = "dle2")]
        public DLE2Response XmlDLE2Data
        {
            get;
            set;
        }
    }

    [Serializable]
    public class DLE2Response
    {
        /// <summary>
        /// XmlSerializer uses this when it reads a reply; it builds an empty object and then sets
        /// each attribute it finds.
        /// </summary>
        public DLE2Response()
        {
        }

        /// <summary>
        /// Takes fifteen strings in attribute order; because they all share one type, a misplaced
        /// argument compiles and sets the wrong flag, so keep the order in step with the
        /// assignments below.
        /// </summary>
        public DLE2Response(string online, string papererror, string printererror, string lasterror, string printout_count, string receiptcount, string pending_report, string waiting_for_user_action, string in_menu, string head_open, string intransaction, string additional_lines_mode, string is_compressing_data, string is_printing, string paper_near_end)
        {
            Online = online;
            Papererror = papererror;
            Printererror = printererror;
            Lasterror = lasterror;
            Printout_count = printout_count;
            Recieptcount = receiptcount;
            Pending_report = pending_report;
            Waiting_user_action = waiting_for_user_action;
            In_menu = in_menu;
            Head_open = head_open;
            Intransaction = intransaction;
            Additional_lines_mode = additional_lines_mode;
            Is_compressing_data = is_compressing_data;
            Is_printing = is_printing;
            Paper_near_end = paper_near_end;
        }

        /// <summary>
        /// Like every attribute here, the value is taken as text exactly as the device sends it;
        /// this class does no conversion to bool or number.
        /// </summary>
        [XmlAttribute(AttributeName = "online")]
        public string Online
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "papererror")]
        public string Papererror
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "printererror")]
        public string Printererror
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "lasterror")]
        public string Lasterror
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "printout_count")]
        public string Printout_count
        {
            get;
            set;
        }

        /// <summary>
        /// XmlSerializer matches on the AttributeName, here receiptcount, and not on the property
        /// name, as it also does for Waiting_user_action; renaming such a property leaves the wire
        /// format unchanged.
        /// </summary>
        [XmlAttribute(AttributeName = "receiptcount")]
        public string Recieptcount
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "pending_report")]
        public string Pending_report
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "waiting_for_user_action")]
        public string Waiting_user_action
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "in_menu")]
        public string In_menu
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "head_open")]
        public string Head_open
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "intransaction")]
        public string Intransaction
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "additional_lines_mode")]
        public string Additional_lines_mode
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "is_compressing_data")]
        public string Is_compressing_data
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "is_printing")]
        public string Is_printing
        {
            get;
            set;
        }

        /// <summary>
        /// Last of the fifteen attributes; a new status attribute needs a property here and, if the
        /// constructor should set it, a matching parameter and assignment.
        /// </summary>
        [XmlAttribute(AttributeName = "paper_near_end")]
        public string Paper_near_end
        {
            get;
            set;
        }
    }
}
