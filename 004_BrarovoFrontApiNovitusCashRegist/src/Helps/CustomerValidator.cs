/*
 * Returns true only when the customer name, tax ID and address are all non-null and non-empty, and
 * false when any one of them is missing.
 */
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    internal static class CustomerValidator
    {
        public static bool CheckCustomer(string customerName, string customerTaxID, string customerAddress)
        {
            if (string.IsNullOrEmpty(customerAddress) || string.IsNullOrEmpty(customerTaxID) || string.IsNullOrEmpty(customerName))
            {
                return false;
            }
            return true;
        }
    }
}
