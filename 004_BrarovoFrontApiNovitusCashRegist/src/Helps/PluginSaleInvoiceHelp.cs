namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;

    /// <summary>
    /// Hold a series of methods to build the input parameters for invoice sale.
    /// </summary>
    internal static class PluginSaleInvoiceHelp
    {
        /// <summary>
        /// Convert <see cref="InvoiceTagOptions"/> value to string.
        /// </summary>
        /// <param name="invoiceTagOptions"><see cref="InvoiceTagOptions"/> option.</param>
        /// <returns>the string value of the enum.</returns>
        public static string ConvertToNumericString(InvoiceTagOptions invoiceTagOptions)
        {
            // Convert.ToInt32 yields the enum's underlying number, e.g. a member with value 3
            // gives "3".
            return Convert.ToInt32(invoiceTagOptions).ToString();
        }
        /// <summary>
        /// Combine DueDate with timestamp.
        /// </summary>
        /// <param name="chequeTask"><see cref="ChequeTask"/> option.</param>
        /// <param name="novitusSettings"><see cref="PaymentTypeWithDueDateSetting"/> option.</param>
        /// <returns>DueDate string with timestamp.</returns>
        public static string SetInvoicePaymentDueDate(ChequeTask chequeTask, IPluginCashRegisterSettings novitusSettings)
        {
            // A due date is produced only when the first card payment's name matches, ignoring
            // case, a payment type marked IsDefault. Otherwise null is returned.
            if (novitusSettings.PaymentTypeWithDueDateSetting.Values.Where(x => x.IsDefault).Where(x => x.Name?.ToLower() == chequeTask.CardPayments?.FirstOrDefault()?.Name?.ToLower()).Any())
            {
                DateTime now = DateTime.Now;
                int numberOfDays = Convert.ToInt32(novitusSettings.InvoicePaymentDueDate.Value);
                // The due date is local time now plus the configured number of days, and the time
                // of day is kept.
                now = now.AddDays(numberOfDays);

                // The colon between date and hour is literal, so the text reads date:hour:minute
                // after the PayBy prefix.
                return string.Format("{0} {1:yyyy-MM-dd:HH:mm}", PluginResources.PayBy, now);
            }

            return null;
        }
        /// <summary>
        /// Try to execute the Invoice Document Number.
        /// </summary>
        /// <param name="invoiceDocumentNumber">the generatede invoice document number.</param>
        /// <returns></returns>
        public static int TryGetInvoiceDocumentNumber(string invoiceDocumentNumber = null)
        {
            PluginContext.Log.StartMethod();
            int documentNumber = 0;
            // Only leading digits count: "123/A" gives 123, while "A/123", an empty string or null
            // give 0.
            var match = Regex.Match(invoiceDocumentNumber ?? string.Empty, @"^\d+");
            if (match.Success)
            {
                // A digit run beyond int range fails to parse and leaves documentNumber at 0,
                // which the comments treat as auto numbering.
                if (!int.TryParse(match.Value, out documentNumber))
                {
                    // Log error : assume that the documentNumber is null,
                    // thus remain 0 -> auto numbering
                    PluginContext.Log.DebugWarn(
                        $"{MethodBase.GetCurrentMethod().Name}: perhaps the documentNumber is null");
                }
            }
            else
            {
                // Log error : assume that the documentNumber is null,
                // thus remain 0 -> auto numbering
                PluginContext.Log.DebugWarn(
                    $"{MethodBase.GetCurrentMethod().Name}: perhaps the documentNumber is null, match.Value is {match.Value}");
            }

            PluginContext.Log.FinishMethod("documentNumber is", documentNumber);
            return documentNumber;
        }
    }
}
