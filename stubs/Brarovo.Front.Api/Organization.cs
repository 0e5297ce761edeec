// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System.Globalization;

namespace Brarovo.Front.Api.Data.Organization
{
    public interface ITerminalsGroup
    {
        string Name { get; }
    }

    public interface ITerminalSettings
    {
        CultureInfo Culture { get; }
    }

    public interface IRestaurant
    {
        string LegalName { get; }
        string TaxId { get; }
    }

    public interface IPaymentType
    {
        string Name { get; }
    }
}
