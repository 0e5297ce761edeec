namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brarovo.Front.Api.Data.Device.Settings;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.Exceptions;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;

    internal static class PluginPaymentHelp
    {
        /// <summary>
        /// Convert the Talrodex payment types (Cash/Card) to printers available payment types .
        /// </summary>
        /// <param name="cardPayments">list contains the payment key.</param>
        /// <param name="cashRegisterSettings">the settings contains Payment types .</param>
        /// <returns>the paymentType as an enum.</returns>
        /// <exception cref="PaymentActionFailedException">If there no payment type found.</exception>
        public static NovitusXML.PaymentType GetPaymentType(List<ChequePayment> cardPayments, CashRegisterSettings cashRegisterSettings)
        {
            // Only the first card payment is used (ProcessPayments passes each payment alone). Its
            // PaymentRegisterId picks a configured payment type, whose Name must match a PaymentType
            // member name exactly, including case. An empty list, an unknown id or an unmatched name
            // all end in the exception.
            if (!Enum.TryParse(cashRegisterSettings.FiscalRegisterPaymentTypes
                    .FirstOrDefault(x => x.Id == cardPayments.FirstOrDefault()?.PaymentRegisterId)?.Name, out NovitusXML.PaymentType paymentType))
            {
                throw new PaymentActionFailedException(PluginResources.PaymentTypeError);
            }

            return paymentType;
        }
    }
}
