/*
 * Builds the advance-payment packet. The command constructor creates a PaymentAdvance whose four
 * properties become attributes of the advance element, with the action written by its XmlEnum
 * name. Replies are read into the nested AddPaymentAdvanceResult.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    /// <summary>
    /// Serialized as "add" or "clear", like PaymentAction.
    /// </summary>
    public enum PaymentAdvanceAction
    {
        /// <summary>
        /// The XML carries only these Name values. Changing one changes the command the printer
        /// receives, while renaming the member does not.
        /// </summary>
        [XmlEnum(Name = "add")]
        AddAdvance,

        [XmlEnum(Name = "clear")]
        ClearAdvance
    }

    /// <summary>
    /// Serializes as &lt;packet&gt;&lt;advance action=".." description=".." ptu=".."
    /// value=".."/&gt;&lt;/packet&gt;.
    /// </summary>
    [XmlRoot(ElementName = "packet")]
    public class AddPaymentAdvanceCommand
    {
        /// <summary>
        /// Needed by XmlSerializer; leaves _advance null, which writes an empty packet.
        /// </summary>
        public AddPaymentAdvanceCommand()
        {
        }

        public AddPaymentAdvanceCommand(PaymentAdvanceAction action, string description, string ptu, decimal value)
        {
            _advance = new PaymentAdvance(action, description, ptu, value);
        }

        [XmlElement(ElementName = "advance")]
        public PaymentAdvance _advance { get; set; }
    }

    [Serializable]
    public class PaymentAdvance
    {
        public PaymentAdvance()
        {
        }

        public PaymentAdvance(PaymentAdvanceAction action, string description, string ptu, decimal value)
        {
            _action = action;
            _description = description;
            _ptu = ptu;
            _value = value;
        }

        /// <summary>
        /// The underscore names never reach the XML; the attribute names here decide what is
        /// written.
        /// </summary>
        [XmlAttribute(AttributeName = "action")]
        public PaymentAdvanceAction _action { get; set; }

        [XmlAttribute(AttributeName = "description")]
        public string _description { get; set; }

        [XmlAttribute(AttributeName = "ptu")]
        public string _ptu { get; set; }

        /// <summary>
        /// Written in invariant form with its scale kept, so 12.50m becomes "12.50".
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public decimal _value { get; set; }

        /// <summary>
        /// Reply counterpart of an advance or a container line; only presence is kept.
        /// </summary>
        [XmlRoot(ElementName = "packet")]
        public class AddPaymentAdvanceResult : CommandResultBase
        {
            [XmlElement(ElementName = "advance")]
            public AdvanceResult _advance { get; set; }
        }

        /// <summary>
        /// Has no members, so anything inside a returned advance element is dropped.
        /// </summary>
        [Serializable]
        public class AdvanceResult
        {
        }
    }
}
