/*
 * Registers hosted services in the service collection and starts or stops every resolved one
 * through the plugin's own IHostedService interface. StartHost calls Start in resolution order,
 * and StopHost walks the same list reversed, so the first service started is the last one stopped.
 */
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension
{
    using System;
    using System.Linq;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.DependencyInjection.Extensions;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;

    internal static class AppHostExtension
    {
        public static IServiceCollection AddHostedService<THostedService>(this IServiceCollection services) where THostedService : class, IHostedService
        {
            if (services == null)
            {
                throw new ArgumentNullException();
            }

            // TryAddEnumerable skips a second registration of the same implementation type, so
            // calling this twice for one class still yields a single instance.
            services.TryAddEnumerable(ServiceDescriptor.Singleton<IHostedService, THostedService>());

            return services;
        }

        public static void StartHost(this IServiceProvider services)
        {
            foreach (var hostedService in services.GetServices<IHostedService>())
            {
                hostedService.Start();
            }
        }

        public static void StopHost(this IServiceProvider services)
        {
            foreach (var hostedService in services.GetServices<IHostedService>().Reverse())
            {
                hostedService.Stop();
            }
        }
    }
}
