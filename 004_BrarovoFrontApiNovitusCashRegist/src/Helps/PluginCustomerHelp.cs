/*
 * Wraps a customer address in a CustomerData whose CustomerText holds the address unchanged; the
 * address is not checked for null or empty.
 */
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.InvoiceData;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Models;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    internal static class PluginCustomerHelp

    {
        public static CustomerData GetCustomerData(string customerAddress)
        {
            return new CustomerData { CustomerText= customerAddress};
        }
    }
}
