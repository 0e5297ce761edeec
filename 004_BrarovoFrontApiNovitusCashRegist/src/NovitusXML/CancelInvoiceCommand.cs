/*
 * Wraps an InvoiceCancel under a packet root so the XML serializer writes the cancel command. The
 * action string goes to InvoiceCancel unchanged and is not checked here.
 */
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    /// <summary>
    /// Packet wrapper of InvoiceCancel: &lt;packet&gt;&lt;invoice action="cancel"/&gt;&lt;/packet&gt;.
    /// </summary>
    [XmlRoot(ElementName = "packet")]
    public class CancelInvoiceCommand
    {
        /// <summary>
        /// Needed by XmlSerializer; leaves Invoice null.
        /// </summary>
        public CancelInvoiceCommand()
        {
        }

        public CancelInvoiceCommand(string action)
        {
            Invoice = new InvoiceCancel(action);
        }

        [XmlElement(ElementName = "invoice")]
        public InvoiceCancel Invoice { get; set; }
    }
}
