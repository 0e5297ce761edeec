/*
 * Contract with a single method that subscribes for a given order.
 */
using JetBrains.Annotations;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface
{
    [UsedImplicitly]
    internal interface IOrderEditScreenChanged
    {
        void Subscribe(IOrder order);
    }
}
