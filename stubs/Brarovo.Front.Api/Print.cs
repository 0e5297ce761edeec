// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System.Xml.Linq;

namespace Brarovo.Front.Api.Data.Print
{
    public class Document
    {
        public Document() { }

        public Document(XElement markup) { Markup = markup; }

        public XElement Markup { get; set; }

        public static explicit operator XElement(Document d) => d?.Markup;

        public static explicit operator Document(XElement x) => new Document(x);

        public override string ToString() => Markup?.ToString();
    }
}
