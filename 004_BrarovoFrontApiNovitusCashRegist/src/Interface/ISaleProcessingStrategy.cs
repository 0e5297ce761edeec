/*
 * Strategy contract that processes one sale's data using a given NovitusWorker.
 */
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Models;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface
{
    internal interface ISaleProcessingStrategy
    {
        void ProcessSale(NovitusWorker novitus, SaleData saleData);
    }
}
