// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
namespace Brarovo.Front.Api.Data.View
{
    public class InputDialogResult
    {
    }

    public class StringInputDialogResult : InputDialogResult
    {
        public StringInputDialogResult(string result) { Result = result; }

        public string Result { get; }
    }
}
