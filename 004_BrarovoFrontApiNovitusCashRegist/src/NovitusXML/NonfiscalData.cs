/*
 * Describes a non-fiscal printout packet, <packet><nonfiscalprintout><line
 * .../>...</nonfiscalprintout></packet>, and its reply. The caller builds Lines objects and passes
 * the list to AddNonFiscalPrintCommand, which wraps it in NonfiscalData. Each Lines becomes one
 * line element with five optional attributes and its Text as element content. The reply type is
 * nested in NonfiscalDataResult and maps only the presence of the nonfiscalprintout element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    [XmlRoot(ElementName = "packet")]
    public class AddNonFiscalPrintCommand
    {

        public AddNonFiscalPrintCommand()
        {
        }

        public AddNonFiscalPrintCommand(List<NonfiscalData.Lines> textLine)
        {
            // The list is stored by reference, not copied, so changes made to it before
            // serializing appear in the packet.
            Data = new NonfiscalData(textLine);
        }

        [XmlElement(ElementName = "nonfiscalprintout")]
        public NonfiscalData Data { get; set; }
    }

    [System.Serializable]
    public class NonfiscalData
    {
        public NonfiscalData()
        {

        }

        public NonfiscalData(List<Lines> textLine)
        {
            TextLine = textLine;
        }

        /// <summary>
        /// XmlElement on a list writes each item as a sibling line element with no wrapper; a null
        /// or empty list yields an empty nonfiscalprintout element.
        /// </summary>
        [XmlElement(ElementName = "line")]
        public List<Lines> TextLine { get; set; }

        [System.Serializable]
        public class Lines
        {
            public Lines()
            {
            }

            /// <summary>
            /// Copies all six values from another line; a null source gives a line with every value
            /// null, which serializes as an empty &lt;line/&gt;.
            /// </summary>
            public Lines(NonfiscalData.Lines textLine)
            {
                this.Type = textLine == null ? null : textLine.Type;
                this.Fontid = textLine == null ? null : textLine.Fontid;
                this.Bold = textLine == null ? null : textLine.Bold;
                this.Center = textLine == null ? null : textLine.Center;
                this.Fontattr = textLine == null ? null : textLine.Fontattr;
                this.Text = textLine == null ? null : textLine.Text;
            }

            [XmlAttribute(AttributeName = "type")]
            public string Type { get; set; }

            [XmlAttribute(AttributeName = "fontid")]
            public string Fontid { get; set; }

            /// <summary>
            /// Written as the element's content; for example, a line with only Text "Total" set
            /// becomes &lt;line&gt;Total&lt;/line&gt;, because null attributes are omitted.
            /// </summary>
            [XmlText]
            public string Text { get; set; }

            [XmlAttribute(AttributeName = "bold")]
            public string Bold { get; set; }

            [XmlAttribute(AttributeName = "center")]
            public string Center { get; set; }

            [XmlAttribute(AttributeName = "fontattr")]
            public string Fontattr { get; set; }
        }
    }

    [System.Serializable]
    public class NonfiscalDataResult
    {
        public NonfiscalDataResult()
        {

        }

        [XmlRoot(ElementName = "packet")]
        public class AddNonFiscalPrintResult : CommandResultBase
        {

            [XmlElement(ElementName = "nonfiscalprintout")]
            public PrintResult NonFiscalPrintResult { get; set; }
        }

        /// <summary>
        /// PrintResult has no members, so attributes on the reply's nonfiscalprintout element are
        /// not mapped.
        /// </summary>
        [System.Serializable]
        public class PrintResult
        {
            public PrintResult()
            {

            }
        }
    }
}
