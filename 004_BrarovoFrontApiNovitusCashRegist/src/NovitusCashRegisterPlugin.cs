/*
 * Starts the plugin from its constructor by installing a shared SynchronizationContext on the
 * constructing thread, creating the dependency container and showing a success notification. The
 * container is held in a CompositeDisposable, so disposing the plugin releases it. If any startup
 * step throws, the constructor shows an error message, logs the exception and shuts the plugin
 * context down.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.Project;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.Project.Infrastructure;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin
{
    [PluginLicenseModuleId(21057301)]
    // ReSharper disable once RedundantExtendsListEntry
    // ReSharper disable once ClassNeverInstantiated.Global
    public sealed class NovitusCashRegisterPlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Static and internal, so one instance is shared across the assembly.
        /// </summary>
        internal static readonly SynchronizationContext _mainSynchronizationContext = new SynchronizationContext();

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();


        public NovitusCashRegisterPlugin()
        {
            PluginLog.StartMethod(PluginContext.Log, "");
            try
            {
                // Set before the container is built, so anything the container creates on this
                // thread sees this context as current.
                SynchronizationContext.SetSynchronizationContext(_mainSynchronizationContext);

                var diContainer = new DIContainer();
                // Registered right after construction, so the container is still released on
                // Dispose even if a later step throws.
                _subscriptions.Add(diContainer);

                PluginContext.Operations.AddNotificationMessage(
                    PluginResources.PluginStartedSuccessfully + " " + GlobalConst.NamePlugin,
                    GlobalConst.NamePlugin,
                    GlobalConst.TimeOutMessage);
                PluginLog.FinishMethod(PluginContext.Log, "Plugin " + GlobalConst.NamePlugin + " started successfully");
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(
                    PluginResources.PluginFailedToStart + " " + GlobalConst.NamePlugin,
                    GlobalConst.NamePlugin,
                    GlobalConst.TimeOutMessage);
                PluginLog.DebugError(PluginContext.Log, "Plugin not started", ex);
                // Reached only on failure, after the error message and log entry.
                PluginContext.Shutdown();
            }
        }

        public void Dispose()
        {
            try
            {
                // Disposes every item added to the composite; any exception is logged rather than
                // rethrown.
                _subscriptions.Dispose();
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(PluginContext.Log, ex, "Dispose");
            }
        }
    }
}
