namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    using System.Linq;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Models;

    /// <summary>
    /// Hold a series of methods to build <see cref="SaleData"/> object for printer function.
    /// </summary>
    internal static class PluginSaleHelp
    {
        /// <summary>
        /// VAT code used for a partial payment line when the sale carries no TaxId.
        /// </summary>
        private const string PARTIAL_PAYMENT_VAT_DEFAULT = "A";

        /// <summary>
        /// Limit passed to Utils.NormalizeString for the unit name sent to the printer.
        /// </summary>
        private const int MAX_MEASURE_NAME = 5;

        /// <summary>
        /// Build <see cref="SaleData"/> object for printer function.
        /// </summary>
        /// <param name="sale">this object contains the sale details such as name,price and quantity...etc.</param>
        /// <param name="novitusSettings">this class contains the settings configured in BackOffice and details about sale tax.</param>
        /// <param name="MaxUnitName">Indicates how many characters can be passed to printer.</param>
        /// <param name="isFullPayment"></param>
        /// <returns>Details about the sale.</returns>
        public static SaleData GetSaleData(
            ChequeSale sale,
            IPluginCashRegisterSettings novitusSettings,
            int MaxUnitName,
            bool isFullPayment)
        {
            PluginContext.Log.StartMethod();

            //Work around for printer issue BH-A-boe0716
            const string defaultUnitMeasure = "pcs";
            // Price is rounded to 2 places and quantity to 3, with halves away from zero, e.g.
            // 1.005 becomes 1.01 and 0.0125 becomes 0.013. A null price or amount becomes 0.
            var price = decimal.Round(sale.Price ?? 0, 2, System.MidpointRounding.AwayFromZero);
            var quantity = decimal.Round(sale.Amount ?? 0, 3, System.MidpointRounding.AwayFromZero);

            var departmentId = string.Empty;
            var subject = string.Empty;
            var paymentAttribute = 0;
            var vatId = PARTIAL_PAYMENT_VAT_DEFAULT;
            var vatIdPayment = string.Empty;
            var action = @"sale";
            // A full payment always looks up the VAT code, which throws when none is found. A
            // partial payment only does so when the sale has a TaxId, and otherwise keeps "A".
            if (isFullPayment || !string.IsNullOrEmpty(sale.TaxId))
            {
                vatId = PluginVatHelps.GetStringVatId(sale, novitusSettings);
            }

            // Falls back to "pcs" when the product lookup returns null.
            var unitMeasure = PluginContext.Operations.TryGetProductById(sale.ProductId)?.MeasuringUnit.Name
                              ?? defaultUnitMeasure;
            unitMeasure = Utils.NormalizeString(unitMeasure, MAX_MEASURE_NAME);

            var itemName = Utils.NormalizeString(sale.Name, MaxUnitName);

            var saleData = new SaleData(
                itemName,
                quantity,
                unitMeasure,
                vatId,
                price,
                sale?.Sum,
                departmentId,
                paymentAttribute,
                subject,
                vatIdPayment,
                action,
                sale?.DiscountSum,
                sale?.IncreaseSum);

            PluginContext.Log.FinishMethod("saleData is", saleData);
            return saleData;
        }
    }
}
