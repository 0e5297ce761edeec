namespace Brarovo.Front.Api.StCashRegisterPlugin
{
    using System;

    /// <summary>
    /// Расчёт скидки/надбавки позиции по цене, количеству и оплаченной сумме.
    /// </summary>
    internal static class OrderCalculator
    {
        /// <summary>
        /// Рассчитать базовую сумму, скидку/надбавку и их проценты.
        /// </summary>
        public static OrderResult Calculate(
            decimal price,
            decimal amount,
            decimal paidSum
        )
        {
            // Конвертируем всё в копейки (целые числа) для точных вычислений
            long priceInCents = (long)Math.Round(price * 100);
            // Quantity is scaled by 1000 to keep three decimals. For price 123.45 and amount 1.5,
            // the values are 12345 and 1500. The total is 12345 * 1500 / 1000 = 18517, since
            // integer division drops the half kopeck.
            long amountInThousandths = (long)Math.Round(amount * 1000);
            // Math.Round uses banker's rounding here, so 0.125 rubles becomes 12 kopecks.
            long paidSumInCents = (long)Math.Round(paidSum * 100);

            // Полная стоимость (в копейках)
            long totalInCents = (priceInCents * amountInThousandths) / 1000;

            // Разница между оплаченной суммой и полной стоимостью
            long moneyDifference = paidSumInCents - totalInCents;

            var discountSum = 0m;
            var discountPerc = 0m;

            var increaseSum = 0m;
            var increasePerc = 0m;

            // A payment below the total is a discount, above it a surcharge, and equal leaves all
            // four values at 0. For a total of 185.17 paid as 170.00, the discount is 15.17, which
            // is 8.19%.
            if (moneyDifference < 0)
            {
                // Скидка
                discountSum = (decimal)Math.Abs(moneyDifference) / 100;

                // Вычисляем процент: делим без потери точности, округляем до 2 знаков
                if (totalInCents != 0)
                {
                    // Используем decimal для точного деления, затем округляем
                    discountPerc = Math.Round((discountSum / ((decimal)totalInCents / 100)) * 100, 2);
                }
            }
            else if (moneyDifference > 0)
            {
                // Надбавка
                increaseSum = (decimal)moneyDifference / 100;

                // Вычисляем процент
                if (totalInCents != 0)
                {
                    // A zero total, from zero price or amount, leaves the percent at 0 even when a
                    // sum is set.
                    increasePerc = Math.Round((increaseSum / ((decimal)totalInCents / 100)) * 100, 2);
                }
            }
            
            // BaseSum carries the truncated kopecks, while PaidSum is returned exactly as passed
            // in.
            decimal baseSum = (decimal)totalInCents / 100; // Преобразуем обратно в рубли для вывода
            return new OrderResult
            {
                BaseSum = baseSum,
                PaidSum = paidSum,
                DiscountSum = discountSum,
                IncreaseSum = increaseSum,
                DiscountPercent = discountPerc,
                IncreasePercent = increasePerc
            };
        }
    }

    /// <summary>
    /// Calculation result. Sums are in rubles and percents are rounded to two decimals.
    /// </summary>
    internal class OrderResult
    {
        public decimal BaseSum {  get; set; }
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
