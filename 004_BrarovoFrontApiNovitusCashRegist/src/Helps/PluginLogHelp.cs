/*
 * Writes debug notices when a cheque task carries text that should print before or after the
 * cheque, because the plugin does not print that non-fiscal text.
 */
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML;
    internal static class PluginLogHelp
    {
        /// <summary>
        /// Log indication about TextBeforeCheque and TextAfterCheque not supported.
        /// </summary>
        /// <param name="chequeTask"></param>
        public static void LogNonSupportedTextBeforeAndAfter(ChequeTask chequeTask)
        {
            // Each text is converted to a string first, and the notice is logged only when that
            // string is non-empty.
            if (!string.IsNullOrEmpty(chequeTask.TextAfterCheque.ToString()))
            {
                PluginContext.Log.DebugInfo("DoCheque :: TextAfterCheque :: Non Fiscal Text not supported!");
            }

            if (!string.IsNullOrEmpty(chequeTask.TextBeforeCheque.ToString()))
            {
                PluginContext.Log.DebugInfo("DoCheque :: TextBeforeCheque :: Non Fiscal Text not supported!");
            }
        }
    }
}
