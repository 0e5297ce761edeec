/*
 * Contract grouping the plugin's log, operation, integration and notification services behind
 * read-only properties.
 */
using JetBrains.Annotations;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface
{
    [UsedImplicitly]
    internal interface IPluginContextWrapper
    {
        ILog Log { get; }

        IOperationService Operation { get; }

        IPluginIntegrationService Integration { get; }

        INotificationService Notification { get; }
    }
}
