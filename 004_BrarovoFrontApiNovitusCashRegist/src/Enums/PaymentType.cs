/*
 * Two payment kinds, card and cash, whose EnumMember attributes give their serialized text names.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums
{

    internal enum PaymentType
    {
        [EnumMember(Value = "Card"  )]
        Card = 1,
        [EnumMember(Value = "Gotówka")]
        Cash = 2
    }

}
