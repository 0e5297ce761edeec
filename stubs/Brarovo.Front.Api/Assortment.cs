// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System.Collections.Generic;

namespace Brarovo.Front.Api.Data.Assortment
{
    public enum ProductType
    {
        Dish,
        Goods,
        Modifier,
        Service
    }

    public interface IProduct
    {
        string Name { get; }
        decimal Price { get; }
        ProductType Type { get; }
        IMeasuringUnit MeasuringUnit { get; }
        IEnumerable<IProductTag> ProductTags { get; }
    }

    public interface IMeasuringUnit
    {
        string Name { get; }
    }

    public interface IProductTag
    {
        IProductTagGroup Group { get; }
        string Value { get; }
    }

    public interface IProductTagGroup
    {
        string Name { get; }
    }
}
