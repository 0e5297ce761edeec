using System;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.CashRegisterFactories;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Worker;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.Project.Infrastructure
{
    /// <summary>
    /// Builds the plug-in's services and starts the hosted ones: the cash-register factory and
    /// the NIP button are registered with the host until Dispose.
    /// </summary>
    internal sealed class DIContainer : IDisposable
    {
        private readonly ServiceProvider _serviceProvider;

        public DIContainer()
        {
            var services = new ServiceCollection();
            services.AddMemoryCache();
            services.AddSingleton<IPluginContextWrapper, PluginContextWrapper>();
            services.AddSingleton<IPluginCashRegisterSettings, PluginCashRegisterSettings>();
            services.AddSingleton<INovitusConnectionManager, NovitusConnectionManager>();
            services.AddSingleton<INipManager, NipManager>();
            services.AddSingleton<IButtonToPaymentScreen, ButtonToPaymentScreen>();
            services.AddSingleton<NovitusCashRegisterFactory>();
            services.AddHostedService<CashRegisterFactoryHostedService>();
            services.AddHostedService<NipButtonHostedService>();

            _serviceProvider = services.BuildServiceProvider();
            _serviceProvider.StartHost();
        }

        public void Dispose()
        {
            _serviceProvider.StopHost();
            _serviceProvider.Dispose();
        }
    }

    /// <summary>
    /// Hands the plug-in's context (log and host services) to the classes built by the container.
    /// </summary>
    internal sealed class PluginContextWrapper : IPluginContextWrapper
    {
        public ILog Log => PluginContext.Log;

        public IOperationService Operation => PluginContext.Operations;

        public IPluginIntegrationService Integration => PluginContext.Integration;

        public INotificationService Notification => PluginContext.Notifications;
    }

    /// <summary>
    /// Registers the cash-register factory with the host while the plug-in runs.
    /// </summary>
    internal sealed class CashRegisterFactoryHostedService : IHostedService
    {
        private readonly NovitusCashRegisterFactory _factory;
        private readonly IPluginContextWrapper _context;
        private IDisposable _registration;

        public CashRegisterFactoryHostedService(NovitusCashRegisterFactory factory, IPluginContextWrapper context)
        {
            _factory = factory;
            _context = context;
        }

        public void Start()
        {
            _registration = _context.Operation.RegisterCashRegisterFactory(_factory);
        }

        public void Stop()
        {
            _registration?.Dispose();
            _registration = null;
        }
    }

    /// <summary>
    /// Puts the NIP button on the payment screen while the plug-in runs.
    /// </summary>
    internal sealed class NipButtonHostedService : IHostedService
    {
        private readonly IButtonToPaymentScreen _button;
        private IDisposable _registration;

        public NipButtonHostedService(IButtonToPaymentScreen button)
        {
            _button = button;
        }

        public void Start()
        {
            _registration = _button.RegisterNipButton();
        }

        public void Stop()
        {
            _registration?.Dispose();
            _registration = null;
        }
    }
}
