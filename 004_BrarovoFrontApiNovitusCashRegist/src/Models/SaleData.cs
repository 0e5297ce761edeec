using System;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Models;

/// <summary>
/// Sale data (for logging only)
/// </summary>
/// <param name="Name">Name</param>
/// <param name="Amount">Amount (for common sale)</param>
/// <param name="MeasureUnit">Measure unit</param>
/// <param name="VatPtu">Tax group</param>
/// <param name="Price">Price</param>
/// <param name="Sum">Sum</param>
/// <param name="Recipe">Consist</param>
/// <param name="SaleCharge">Markup</param>
/// <param name="Plu">FS code</param>
/// <param name="Description">Description</param>
/// <param name="SaleAction">Action for not in refund receipt (1 - return, 3 - cancel return)</param>
/// <param name="DiscountSum">Overall item discounts</param>
/// <param name="IncreaseSum">Overall item charges</param>
internal record SaleData(
    string? Name,
    decimal? Amount,
    string? MeasureUnit,
    string? VatPtu,
    decimal? Price,
    decimal? Sum,
    string? Recipe,
    decimal SaleCharge,
    string? Plu,
    string? Description,
    string? SaleAction,
    decimal? DiscountSum,
    decimal? IncreaseSum);
