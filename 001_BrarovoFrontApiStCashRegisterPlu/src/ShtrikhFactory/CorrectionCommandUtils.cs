/*
 * Builds the byte payloads of correction commands for the fiscal register and reads command byte
 * codes attached to enum fields. Every Build*Payload method starts from BuildPaymentAndLegacyVat,
 * which writes the correction type, the calculation sign, six payment amounts and six legacy VAT
 * amounts. Each variant then appends the tax-system byte and the newer VAT amounts in its own
 * order. HasVat5Or7Block and HasVat22Block only report whether those newer amounts are nonzero.
 * The builders never check the amounts themselves and write whatever they are given.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory
{
    /// <summary>
    /// Allowed on fields only, which includes enum members; GetCommandCode reads it back from the
    /// member's field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class CommandCodeAttribute : Attribute
    {
        public byte[] Code { get; }

        /// <summary>
        /// Because of params, an attribute written with no arguments stores an empty array rather
        /// than null, so GetCommandCode returns that empty array instead of throwing.
        /// </summary>
        public CommandCodeAttribute(params byte[] code)
        {
            Code = code;
        }
    }

    internal static class CommandExtensions
    {
        /// <summary>
        /// Finds the enum field whose name equals command.ToString() and returns the bytes of its
        /// CommandCodeAttribute. A value that is not a single named member, such as an undefined
        /// number whose ToString is digits, finds no field. Attribute.GetCustomAttribute then
        /// throws ArgumentNullException before the check below runs.
        /// </summary>
        public static byte[] GetCommandCode(this Enum command)
        {
            var codeAttr = (CommandCodeAttribute)Attribute.GetCustomAttribute(
                command.GetType().GetField(command.ToString()),
                typeof(CommandCodeAttribute));
            var code = codeAttr?.Code;
            // Null here means the member exists but carries no CommandCodeAttribute; the message
            // names the member.
            if (code == null)
                throw new ArgumentException($"No CommandCodeAttribute found for {command}");
            return code;
        }
    }

    internal static class CorrectionCommandHelper
    {
        /// <summary>
        /// True when any of the four amounts differs from zero, negative values included; for
        /// example 0, 0, 12.5, 0 gives true, and all zeros give false.
        /// </summary>
        public static bool HasVat5Or7Block(decimal nds5, decimal nds7, decimal nds5105, decimal nds7107)
        {
            return nds5 != decimal.Zero ||
                   nds7 != decimal.Zero ||
                   nds5105 != decimal.Zero ||
                   nds7107 != decimal.Zero;
        }

        /// <summary>
        /// Same test as HasVat5Or7Block, applied to the two 22 amounts only.
        /// </summary>
        public static bool HasVat22Block(decimal nds22, decimal nds22122)
        {
            return nds22 != decimal.Zero || nds22122 != decimal.Zero;
        }

        /// <summary>
        /// Decides the extended form from the 5 and 7 amounts alone, so it is true exactly when
        /// HasVat5Or7Block is; the 22 amounts play no part.
        /// </summary>
        public static bool UseRrFf4AExtendedLength(decimal nds5, decimal nds7, decimal nds5105, decimal nds7107)
        {
            return HasVat5Or7Block(nds5, nds7, nds5105, nds7107);
        }

        /// <summary>
        /// Writes the shared prefix, then either the four 5/7 amounts followed by the tax-system
        /// byte, or the tax-system byte alone. The cast to byte keeps only the low eight bits of
        /// taxType, so 256 would be sent as 0.
        /// </summary>
        public static List<byte> BuildFf4A69Or77Payload(
            byte correctionType,
            byte calculationSign,
            decimal totalSum,
            decimal cash,
            decimal card,
            decimal prepayment,
            decimal credit,
            decimal consideration,
            decimal nds20,
            decimal nds10,
            decimal nds0,
            decimal ndsWo,
            decimal nds20120,
            decimal nds10110,
            decimal nds5,
            decimal nds7,
            decimal nds5105,
            decimal nds7107,
            int taxType,
            bool appendExtendedVatBeforeTaxType)
        {
            var cmd = BuildPaymentAndLegacyVat(
                correctionType,
                calculationSign,
                totalSum,
                cash,
                card,
                prepayment,
                credit,
                consideration,
                nds20,
                nds10,
                nds0,
                ndsWo,
                nds20120,
                nds10110);

            if (appendExtendedVatBeforeTaxType)
            {
                cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds5));
                cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds7));
                cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds5105));
                cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds7107));
                // Here the tax byte closes the payload; in BuildRrFf4A89Payload it comes before
                // these same four amounts.
                cmd.Add((byte)taxType);
            }
            else
            {
                cmd.Add((byte)taxType);
            }

            return cmd;
        }

        /// <summary>
        /// Unlike BuildFf4A69Or77Payload, always writes the tax-system byte directly after the
        /// legacy VAT block and then all four 5/7 amounts, even when every one is zero.
        /// </summary>
        public static List<byte> BuildRrFf4A89Payload(
            byte correctionType,
            byte calculationSign,
            decimal totalSum,
            decimal cash,
            decimal card,
            decimal prepayment,
            decimal credit,
            decimal consideration,
            decimal nds20,
            decimal nds10,
            decimal nds0,
            decimal ndsWo,
            decimal nds20120,
            decimal nds10110,
            decimal nds5,
            decimal nds7,
            decimal nds5105,
            decimal nds7107,
            int taxType)
        {
            var cmd = BuildPaymentAndLegacyVat(
                correctionType,
                calculationSign,
                totalSum,
                cash,
                card,
                prepayment,
                credit,
                consideration,
                nds20,
                nds10,
                nds0,
                ndsWo,
                nds20120,
                nds10110);
            cmd.Add((byte)taxType);
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds5));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds7));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds5105));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds7107));
            return cmd;
        }

        /// <summary>
        /// Appends all six newer VAT amounts in the order 5, 7, 5/105, 7/107, 22, 22/122, and puts
        /// the tax-system byte last.
        /// </summary>
        public static List<byte> BuildPosCenterFf7CPayload(
            byte correctionType,
            byte calculationSign,
            decimal totalSum,
            decimal cash,
            decimal card,
            decimal prepayment,
            decimal credit,
            decimal consideration,
            decimal nds20,
            decimal nds10,
            decimal nds0,
            decimal ndsWo,
            decimal nds20120,
            decimal nds10110,
            decimal nds5,
            decimal nds7,
            decimal nds5105,
            decimal nds7107,
            decimal nds22,
            decimal nds22122,
            int taxType)
        {
            var cmd = BuildPaymentAndLegacyVat(
                correctionType,
                calculationSign,
                totalSum,
                cash,
                card,
                prepayment,
                credit,
                consideration,
                nds20,
                nds10,
                nds0,
                ndsWo,
                nds20120,
                nds10110);
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds5));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds7));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds5105));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds7107));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds22));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds22122));
            cmd.Add((byte)taxType);
            return cmd;
        }

        /// <summary>
        /// Writes the prefix shared by every variant: two single bytes, then each amount through
        /// ShtrihHelper.ConvertDecimalToFiveBytes. The order of these calls fixes the field
        /// positions in the payload, so swapping two lines moves a value into another field without
        /// any error.
        /// </summary>
        private static List<byte> BuildPaymentAndLegacyVat(
            byte correctionType,
            byte calculationSign,
            decimal totalSum,
            decimal cash,
            decimal card,
            decimal prepayment,
            decimal credit,
            decimal consideration,
            decimal nds20,
            decimal nds10,
            decimal nds0,
            decimal ndsWo,
            decimal nds20120,
            decimal nds10110)
        {
            // The correction type comes first and the calculation sign second, ahead of all
            // amounts.
            var cmd = new List<byte>
            {
                correctionType,
                calculationSign
            };
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(totalSum));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(cash));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(card));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(prepayment));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(credit));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(consideration));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds20));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds10));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds0));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(ndsWo));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds20120));
            cmd.AddRange(ShtrihHelper.ConvertDecimalToFiveBytes(nds10110));
            return cmd;
        }
    }
}
