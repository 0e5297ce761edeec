// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using Brarovo.Front.Api.Data.View;

namespace Brarovo.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowOkPopup(string title, string message);
        void ShowErrorPopup(string message);
        bool ShowOkCancelPopup(string title, string message, string okText = null, string cancelText = null);
        void ShowClosePopup(string title, string message);
        void ChangeProgressBarMessage(string message);

        // Only title, initialText and maxLength are evident from the caller; the other names are guesses.
        InputDialogResult ShowExtendedKeyboardDialog(string title, string initialText, bool isMultiline, int maxLength,
            bool capitalize, bool enableCardSlider, bool enableBarcode, bool isPassword, string hint, string placeholder);
    }
}
