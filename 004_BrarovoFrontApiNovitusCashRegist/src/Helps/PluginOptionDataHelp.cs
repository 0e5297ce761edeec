namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML;
    using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.InvoiceData;

    /// <summary>
    /// Hold a series of methods to build <see cref="OptionData"/> object for printer function.
    /// </summary>
    internal static class PluginOptionDataHelp
    {
        /// <summary>
        /// Build <see cref="TagData"/> object for printer function <see cref="NovitusWorker.SaleInvoice(Brarovo.Front.Api.Data.Device.Tasks.InvoiceSale,out string)"/>.
        /// </summary>
        /// <returns>additional information or instructions.</returns>
        public static OptionData GetOptionData()
        {
            // The option is sent as the enum's integer value, not its name, because OptionId holds
            // a numeric string.
            string optionIdValue = PluginSaleInvoiceHelp.ConvertToNumericString(InvoiceTagOptions.EnabledPayments);

            return new OptionData
            {
                OptionId = optionIdValue
            };
        }
    }
}
