namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    using System.Globalization;
    using NovitusXML;

    /// <summary>
    /// Hold a series of methods to response Modifiers request by printer .
    /// </summary>
    internal static class PluginModifierHelp
    {
        /// <summary>
        /// Build <see cref="ItemModifier"/> object to response the Markup Modifier request by printer.
        /// </summary>
        /// <param name="IncreaseSum">increase amount value of the dish.</param>
        /// <returns>Increase Actions.</returns>
        public static ItemModifier GetMarkup(decimal? IncreaseSum)
        {
            // The sum is formatted with two decimals and invariant culture, so the printer always
            // gets a dot separator, e.g. 12.5 becomes "12.50". A null sum leaves ModValue null.
            return new ItemModifier
            {
                ModValue = IncreaseSum?.ToString("F2", CultureInfo.InvariantCulture),
                ModName = "Markup",
                ModAction = "markup", // Determines what the sum need to do, whether it's a discount or an increase
                ModDescid = "1"
            };
        }

        /// <summary>
        /// Build <see cref="ItemModifier"/> object to response the Discount Modifier request by printer.
        /// </summary>
        /// <param name="DiscountSum">discount amount value of the dish.</param>
        /// <returns>Discount.</returns>
        public static ItemModifier GetDiscount(decimal? DiscountSum)
        {
            // Same shape as GetMarkup. Only ModName and ModAction differ, and ModDescid is "1" for
            // both.
            return new ItemModifier
            {
                ModValue = DiscountSum?.ToString("F2", CultureInfo.InvariantCulture),
                ModName = "Discount",
                ModAction = "discount", // Determines what the sum need to do, whether it's a discount or an increase
                ModDescid = "1"
            };
        }
    }
}
