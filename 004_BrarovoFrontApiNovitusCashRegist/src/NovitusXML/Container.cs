/*
 * Packet classes for deposit-container lines and for closing a container document. Each pair has a
 * "packet" root whose static Create only wraps, plus a payload whose properties all serialize as
 * attributes and whose own Create fills them. A caller builds the payload, wraps it, then
 * serializes the wrapper. No value is checked anywhere.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    /// <summary>
    /// A deposit container line: &lt;packet&gt;&lt;container action="sale" price=".."
    /// type="out|in" quantity=".."/&gt;&lt;/packet&gt;. "out" is a container sold with the goods,
    /// "in" one taken back.
    /// </summary>
    [XmlRoot(ElementName = "packet")]
    public class PacketContainer
    {
        /// <summary>
        /// When Container is null the serializer writes no child, giving an empty packet.
        /// </summary>
        [XmlElement(ElementName = "container")]
        public ContainerPacket Container { get; set; }

        public static PacketContainer Create(ContainerPacket container)
        {
            return new PacketContainer { Container = container };
        }
    }

    [Serializable]
    public class ContainerPacket
    {
        [XmlAttribute(AttributeName = "action")]
        public string Action { get; set; }

        [XmlAttribute(AttributeName = "price")]
        public decimal Price { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Decimals serialize in invariant form, so 1.5 is written as "1.5" whatever the machine's
        /// culture.
        /// </summary>
        [XmlAttribute(AttributeName = "quantity")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// A null action or type leaves that attribute out of the XML instead of failing.
        /// </summary>
        public static ContainerPacket Create(string action, decimal price, string type, decimal quantity)
        {
            return new ContainerPacket { Action = action, Price = price, Type = type, Quantity = quantity };
        }
    }

    /// <summary>
    /// Closes a container document: &lt;packet&gt;&lt;container action="close" systemno=".."
    /// checkout=".." cashier=".."/&gt;&lt;/packet&gt;.
    /// </summary>
    [XmlRoot(ElementName = "packet")]
    public class CloseContainerCommand
    {
        [XmlElement(ElementName = "container")]
        public ReceiptContainer Container { get; set; }

        public static CloseContainerCommand Create(ReceiptContainer container)
        {
            return new CloseContainerCommand { Container = container };
        }
    }

    [Serializable]
    public class ReceiptContainer
    {
        [XmlAttribute(AttributeName = "action")]
        public string Action { get; set; }

        [XmlAttribute(AttributeName = "systemno")]
        public string Systemno { get; set; }

        /// <summary>
        /// An int, so it is always written, checkout="0" included.
        /// </summary>
        [XmlAttribute(AttributeName = "checkout")]
        public int Checkout { get; set; }

        [XmlAttribute(AttributeName = "cashier")]
        public string Cashier { get; set; }

        /// <summary>
        /// As with the container line, a null systemno or cashier leaves that attribute out.
        /// </summary>
        public static ReceiptContainer Create(string action, string systemno, int checkout, string cashier)
        {
            return new ReceiptContainer { Action = action, Systemno = systemno, Checkout = checkout, Cashier = cashier };
        }
    }
}
