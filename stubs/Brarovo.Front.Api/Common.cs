// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
namespace Brarovo.Front.Api.Data.Common
{
    // No type from this namespace is named by the plug-ins; this class only makes the namespace exist.
    public sealed class CommonNamespaceMarker
    {
    }
}
