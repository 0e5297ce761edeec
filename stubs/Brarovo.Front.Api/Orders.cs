// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        DateTime OpenTime { get; }
        decimal ResultSum { get; }
        IUser Cashier { get; }
        IEnumerable<IOrderItem> Items { get; }
    }

    public interface IOrderItem
    {
    }

    public interface IOrderProductItem : IOrderItem
    {
        IProduct Product { get; }
        decimal ResultSum { get; }
    }

    public class PastOrder
    {
        public int Number { get; set; }
        public DateTime OpenTime { get; set; }
        public List<PastOrderPayment> Payments { get; set; } = new List<PastOrderPayment>();
        public List<PastOrderItem> Items { get; set; } = new List<PastOrderItem>();
    }

    public class PastOrderPayment
    {
        public decimal Sum { get; set; }
    }

    public class PastOrderItem
    {
        public IProduct Product { get; set; }
    }

    public class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPublic)
        {
            Value = value;
            IsPublic = isPublic;
        }

        public string Value { get; }
        public bool IsPublic { get; }
    }
}
