namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    using System.Linq;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;
    /// <summary>
    /// Hold a series of methods to manage VATs.
    /// </summary>
    internal static class PluginVatHelps
    {
        /// <summary>
        /// Get the VatId if Found (use to send on the request of Stronghold 1.4.x.x).
        /// </summary>
        /// <param name="novitusSettings">settings configured in BackOffice.</param>
        /// <param name="vatId">vatId sent by Brarovo.</param>
        /// <param name="vatPercent">vat percentage.</param>
        /// <param name="isTaxable">taxable status.</param>
        /// <returns>vatId or throws an error indicate that no VAT the found.</returns>
        public static int GetVatId(IPluginCashRegisterSettings novitusSettings, string vatId, decimal vatPercent, bool isTaxable)
        {
            // A blank vatId falls back to the first default tax item with the same taxable flag.
            // For taxable sales the percent must also match exactly; for non-taxable ones the
            // percent is ignored.
            if (string.IsNullOrWhiteSpace(vatId))
            {
                // get the default VAT
                // Enhancement: The defaults should be setup in Backoffice
                // that this is the default code for VAT0
                var vat = novitusSettings.GetDefaultDeviceSettings().FiscalRegisterTaxItems
                    .FirstOrDefault(vatData => vatData.IsTaxable == isTaxable && (!isTaxable || (vatData.TaxPercent == vatPercent)));
                if (vat != null)
                {
                    // A non-numeric configured TaxId makes int.Parse throw a FormatException
                    // rather than PaymentActionFailedException.
                    return int.Parse(vat.TaxId);
                }

                PluginContext.Log.InfoFormat($"VAT not found for percent: {vatPercent},taxable:{isTaxable}");
                throw new Exceptions.PaymentActionFailedException("VAT not found.");
            }

            // A given vatId is accepted only as a whole number, e.g. "2". A letter code such as
            // "A" is rejected here.
            if (int.TryParse(vatId, out int intValue))
            {
                return intValue;
            }

            PluginContext.Log.InfoFormat("Incorrect VAT: " + vatId);
            throw new Exceptions.PaymentActionFailedException("VAT not found.");
        }

        /// <summary>
        /// Get Vat Id if found (use to send on the request of Stronghold 2.0.x.x).
        /// </summary>
        /// <param name="novitusSettings">settings configured in BackOffice.</param>
        /// <param name="vatId">vatId sent by Brarovo.</param>
        /// <param name="vatPercent">vat percentage.</param>
        /// <param name="isTaxable">taxable status.</param>
        /// <returns>vatId or throw an error that no Vat is found.</returns>
        public static string GetStringVatId(IPluginCashRegisterSettings novitusSettings, string vatId, decimal vatPercent, bool isTaxable)
        {
            // Same default lookup as GetVatId, but the TaxId is returned as text, so letter codes
            // pass through.
            if (string.IsNullOrWhiteSpace(vatId))
            {
                // get the default VAT
                // Enhancement: The defaults should be setup in Backoffice
                // that this is the default code for VAT0
                var vat = novitusSettings.GetDefaultDeviceSettings().FiscalRegisterTaxItems
                    .FirstOrDefault(vatData => vatData.IsTaxable == isTaxable && (!isTaxable || (vatData.TaxPercent == vatPercent)));

                if (vat != null)
                {
                    return vat.TaxId;
                }

                PluginContext.Log.InfoFormat($"VAT not found for: {vatPercent},taxable:{isTaxable}");
                throw new Exceptions.PaymentActionFailedException("VAT not found.");
            }

            // Any non-blank vatId is returned unchanged, with no check against the configured tax
            // items.
            if (!string.IsNullOrEmpty(vatId))
            {
                return vatId;
            }

            PluginContext.Log.InfoFormat("Incorrect VAT: " + vatId);
            throw new Exceptions.PaymentActionFailedException("VAT not found.");
        }

        /// <summary>
        /// Get the VAT ID if found (use to send on the request of Stronghold 1.4.x.x).
        /// </summary>
        /// <param name="sale">sale object contains the sale details.</param>
        /// <param name="novitusSettings">setting configured in BackOffice.</param>
        /// <returns>vatId or throw an error that indicate VAT not found.</returns>
        public static int GetVatId(ChequeSale sale, IPluginCashRegisterSettings novitusSettings)
        {
            // A null Vat counts as 0 percent, which only matters when TaxId is blank and the sale
            // is taxable.
            return GetVatId(novitusSettings, sale.TaxId, sale.Vat ?? 0, sale.IsTaxable);
        }

        /// <summary>
        /// Get the VAT ID if found (use to send on the request of Stronghold 2.0.x.x).
        /// </summary>
        /// <param name="sale">sale object contains the sale details.</param>
        /// <param name="novitusSettings">setting configured in BackOffice.</param>
        /// <returns>vatId or throw an error that indicate VAT not found.</returns>
        public static string GetStringVatId(ChequeSale sale, IPluginCashRegisterSettings novitusSettings)
        {
            // A null Vat counts as 0 percent, which only matters when TaxId is blank and the sale
            // is taxable.
            return GetStringVatId(novitusSettings, sale.TaxId, sale.Vat ?? 0, sale.IsTaxable);
        }
    }
}
