/*
 * Payment actions, which XmlSerializer writes as add or clear.
 */
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    public enum PaymentAction
    {
        [XmlEnum(Name = "add")]
        AddPayment,

        [XmlEnum(Name = "clear")]
        ClearPayment
    }
}
