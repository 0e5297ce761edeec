/*
 * Line kinds for Novitus XML. XmlEnum maps each one to the lowercase name that XmlSerializer
 * writes, for example Qrcode becomes qrcode.
 */
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    public enum LineType
    {
        [XmlEnum(Name = "line")]
        Line,

        [XmlEnum(Name = "barcode")]
        Barcode,

        [XmlEnum(Name = "qrcode")]
        Qrcode,

        [XmlEnum(Name = "underline")]
        Underline,

        [XmlEnum(Name = "graphic")]
        Graphic
    }
}
