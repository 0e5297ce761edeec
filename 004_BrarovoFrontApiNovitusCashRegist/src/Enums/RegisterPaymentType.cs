/*
 * Ten payment kinds numbered 1 to 10. Each carries an EnumMember value equal to its own name, so
 * serializers that honour that attribute write the name unchanged.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums
{
    internal enum RegisterPaymentType
    {
        [EnumMember(Value = "Card")]
        Card = 1,

        [EnumMember(Value = "Cheque")]
        Cheque = 2,

        [EnumMember(Value = "Voucher")]
        Voucher = 3,

        [EnumMember(Value = "Credit")]
        Credit = 4,

        [EnumMember(Value = "Transfer")]
        Transfer = 5,

        [EnumMember(Value = "Account")]
        Account = 6,

        [EnumMember(Value = "Foreign")]
        Foreign = 7,

        /// <summary>
        /// Cash is 8 here but 2 in PaymentType, so casting between the two enums does not map cash
        /// correctly.
        /// </summary>
        [EnumMember(Value = "Cash")]
        Cash = 8,

        [EnumMember(Value = "Mobile")]
        Mobile = 9,

        [EnumMember(Value = "Token")]
        Token = 10
    }
}
