/*
 * Sends one sale line to the worker with a discount modifier built from the sale's discount sum.
 */
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Models;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.StrategySale
{
    /// <summary>
    /// An item with the sale's discount sum attached as a discount modifier.
    /// </summary>
    internal sealed class DiscountSaleProcessingStrategy : ISaleProcessingStrategy
    {
        /// <summary>
        /// A null Amount, Price or Sum is sent as 0 rather than stopping the sale. GetDiscount
        /// receives DiscountSum as it is.
        /// </summary>
        public void ProcessSale(NovitusWorker novitus, SaleData saleData)
        {
            novitus.AddItem(saleData.Name, saleData.Amount ?? 0, saleData.MeasureUnit, saleData.VatPtu, saleData.Price ?? 0,
                saleData.Sum ?? 0, saleData.Recipe, saleData.SaleCharge, saleData.Plu, saleData.Description, saleData.SaleAction,
                PluginModifierHelp.GetDiscount(saleData.DiscountSum));
        }
    }
}
