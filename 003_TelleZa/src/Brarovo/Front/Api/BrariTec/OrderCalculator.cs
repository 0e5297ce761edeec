/*
 * Splits the gap between a computed order total and the sum actually paid into either a discount
 * or a surcharge, in money and as a percentage of the total, working in integer kopecks and
 * thousandths of a unit before converting back to decimal for OrderResult.
 */
using System;

namespace Brarovo.Front.Api.BrariTec
{
    internal static class OrderCalculator
    {
        public static OrderResult Calculate(decimal price, decimal amount, decimal paidSum)
        {
            // Переводим цену в копейки для вычислений
            long priceKop = (long)Math.Round(price * 100);
            // Quantity is kept in thousandths, so 1.5 becomes 1500 and anything finer than 0.001
            // is rounded off.
            long amountUnit = (long)Math.Round(amount * 1000);
            long paidSumKop = (long)Math.Round(paidSum * 100);

            // Вычисляем итоговую сумму в копейках
            long finalCalcSum = (priceKop * amountUnit) / 1000;
            long paidDiffSum = paidSumKop - finalCalcSum;

            decimal priceDiscount = 0;
            decimal priceIncrease = 0;
            decimal percentDiscount = 0;
            decimal percentIncrease = 0;

            if (paidDiffSum < 0)
            {
                // Скидка
                priceDiscount = (decimal)Math.Abs(paidDiffSum) / 100;
                if (finalCalcSum != 0)
                {
                    // Paying 18.00 against 18.51 gives a 0.51 discount and 0.51 / 18.51 × 100 ≈
                    // 2.755, stored as 2.76; a zero total leaves the percent at 0.
                    percentDiscount = Math.Round((priceDiscount / ((decimal)finalCalcSum / 100)) * 100, 2);
                }
            }
            else if (paidDiffSum > 0)
            {
                // Надбавка
                priceIncrease = (decimal)paidDiffSum / 100;
                if (finalCalcSum != 0)
                {
                    percentIncrease = Math.Round((priceIncrease / ((decimal)finalCalcSum / 100)) * 100, 2);
                }
            }

            decimal baseSum = (decimal)finalCalcSum / 100;

            // PaidSum keeps the caller's unrounded value, not the kopeck value used for the
            // difference.
            return new OrderResult
            {
                BaseSum = baseSum,
                PaidSum = paidSum,
                DiscountSum = priceDiscount,
                IncreaseSum = priceIncrease,
                DiscountPercent = percentDiscount,
                IncreasePercent = percentIncrease
            };
        }
    }

    internal class OrderResult
    {
        public decimal BaseSum { get; set; }
        public decimal PaidSum { get; set; }
        public decimal DiscountSum { get; set; }
        public decimal IncreaseSum { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal IncreasePercent { get; set; }

        public override string ToString()
        {
            return $"База: {BaseSum:F2} → Оплачено: {PaidSum:F2} | " +
                   $"Скидка: {DiscountSum:F2} руб. ({DiscountPercent:F2}%) | " +
                   $"Надбавка: {IncreaseSum:F2} руб. ({IncreasePercent:F2}%)";
        }
    }
}
