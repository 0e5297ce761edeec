/*
 * Checks the pure rules of the Solrerex plug-in with no device or host: splitting sale lines whose
 * price times amount misses their sum, discount and increase arithmetic, mapping of VAT rates to
 * tax ids, and error text built from device error replies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.BrariTec;
using Brarovo.Front.Api.BrariTec.SyveTia;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Xunit;

namespace Brarovo.Plugins.Tests.Solrerex
{
    public class RuleTests
    {
        [Fact]
        public void SaleThatMissesPriceTimesAmountIsSplitIntoOneAndRest()
        {
            // 33.33 × 3 = 99.99 misses the sum of 100, so the line splits into 1 × 33.34 and 2 ×
            // 33.33 = 66.66, which add back to 100.
            var sales = new List<ChequeSale> { new ChequeSale { Name = "Tea", Price = 33.33m, Amount = 3, Sum = 100m } }
                .GenerateNewChequeTaskSales();

            Assert.Equal(2, sales.Count);
            Assert.Equal((1m, 33.34m, 33.34m), (sales[0].Amount.Value, sales[0].Price.Value, sales[0].Sum.Value));
            Assert.Equal((2m, 33.33m, 66.66m), (sales[1].Amount.Value, sales[1].Price.Value, sales[1].Sum.Value));
        }

        [Fact]
        public void FractionalSaleGetsPriceFromSumAndNegativeSumIsRefused()
        {
            // For a fractional amount the price is taken from the sum: 45 / 0.5 = 90, replacing
            // the 100 given.
            var sale = new List<ChequeSale> { new ChequeSale { Price = 100m, Amount = 0.5m, Sum = 45m } }
                .GenerateNewChequeTaskSales().Single();
            Assert.Equal(90m, sale.Price);

            Assert.Throws<DeviceException>(() =>
                new List<ChequeSale> { new ChequeSale { Price = 1m, Amount = 1, Sum = -1m } }.GenerateNewChequeTaskSales());
        }

        [Fact]
        public void OrderCalculatorGivesDiscountOrIncreaseInKopecks()
        {
            // 123.45 × 1.5 = 185.175 gives a base of 185.17; against the 180 charged, the discount
            // is 5.17, which is 2.79 % of the base.
            var discount = OrderCalculator.Calculate(123.45m, 1.5m, 180m);
            Assert.Equal((185.17m, 5.17m, 2.79m, 0m), (discount.BaseSum, discount.DiscountSum, discount.DiscountPercent, discount.IncreaseSum));

            // 10 × 2 = 20 against 21 charged is an increase of 1, which is 5 % of the base.
            var increase = OrderCalculator.Calculate(10m, 2m, 21m);
            Assert.Equal((20m, 1m, 5m, 0m), (increase.BaseSum, increase.IncreaseSum, increase.IncreasePercent, increase.DiscountSum));
        }

        [Fact]
        public void TaxIdsMapTodaysAndLastYearsRates()
        {
            // An explicit TaxId wins over the VAT rate; non-taxable lines get id 6 and a VAT of 10
            // gets id 2.
            Assert.Equal(7, PluginHelpers.FindTaxId(new ChequeSale { TaxId = "7", IsTaxable = true, Vat = 22 }));
            Assert.Equal(6, PluginHelpers.FindTaxId(new ChequeSale { IsTaxable = false }));
            Assert.Equal(2, PluginHelpers.FindTaxId(new ChequeSale { IsTaxable = true, Vat = 10 }));
            // The table holds 22 % since 2026-01-01; the 20 % of before still maps to ids 1 and 3.
            Assert.Equal(22m, PluginHelpers.Taxes.Single(t => t.TaxId == "1").TaxPercent);
            Assert.Equal(1, PluginHelpers.FindTaxId(new ChequeSale { IsTaxable = true, Vat = 20 }));
            Assert.Equal(3, PluginHelpers.FindTaxId(new ChequeSale { IsTaxable = true, IsCalculated = true, Vat = 20 }));
            Assert.Equal(3, PluginHelpers.FindTaxId(new ChequeSale { IsTaxable = true, IsCalculated = true, Vat = 22 }));
            // A rate with no matching id, or a taxable line with no rate at all, is refused.
            Assert.Throws<DeviceException>(() => PluginHelpers.FindTaxId(new ChequeSale { IsTaxable = true, Vat = 13 }));
            Assert.Throws<DeviceException>(() => PluginHelpers.FindTaxId(new ChequeSale { IsTaxable = true }));
        }

        [Fact]
        public void ErrorReplyGivesCodeAndDescription()
        {
            // A plain ERROR reply gives only the text for its number; an Err reply also puts the
            // number in front and its TAG and PAR after the text.
            var error = new SolrerexException(XElement.Parse("<ERROR No=\"37\"/>"));
            Assert.Equal(37, error.ErrorCode);
            Assert.Equal("Операция невыполнима: документ не открыт", error.Message);

            var fiscal = new SolrerexException(XElement.Parse("<Err No=\"21\" TAG=\"1008\" PAR=\"3\"/>"));
            Assert.Equal(21, fiscal.ErrorCode);
            Assert.Equal("(21) Операция ФН невыполнима: смена закрыта (TAG: 1008,PAR: 3)", fiscal.Message);
        }
    }
}
