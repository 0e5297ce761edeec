// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
        string Name { get; }
        string Code { get; }
    }

    public interface ICafeSession
    {
    }

    public interface ICredentials
    {
    }
}
