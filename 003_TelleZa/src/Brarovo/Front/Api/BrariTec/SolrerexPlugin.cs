using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;

using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.BrariTec
{
    [PluginLicenseModuleId(21064718)]
    public sealed class SolrerexPlugin : IFrontPlugin
    {
        // Стэк добавленных в операционный сервис подписок.
        // При выключении плагина все добавленные подписки будут корректно удалены.
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        

        /// <summary>
        /// If registration fails, the plugin logs the reason, shuts down and returns, so nothing is
        /// pushed and Dispose has nothing to release.
        /// </summary>
        public SolrerexPlugin()
        {
            var solrerexCRFactory = new SolrerexCashRegisterFactory();
            try
            {
                _subscriptions.Push(PluginContext.Operations.RegisterCashRegisterFactory(solrerexCRFactory));
            }
            catch (LicenseRestrictionException licEx)
            {
                PluginContext.Log.Warn(licEx.Message);
                PluginContext.Shutdown();
                return;
            }
            catch (PaymentSystemRegistrationException ex)
            {
                PluginContext.Log.WarnFormat("Solrerex cash register factory: '{0}' wasn't registered. Reason: {1}", solrerexCRFactory.Description, ex.Message);
                PluginContext.Shutdown();
                return;
            }

            PluginContext.Log.InfoFormat("Solrerex cash register factory: '{0}' was successfully registered on server.", solrerexCRFactory.Description);
        }

        public void Dispose()
        {
            if (_subscriptions.Any())
            {
                // A Stack enumerates last-in first, so subscriptions are released in reverse order
                // of registration. Only RemotingException is swallowed, and any other exception
                // stops the loop.
                foreach (var subscription in _subscriptions)
                {
                    try
                    {
                        subscription.Dispose();
                    }
                    catch (RemotingException)
                    {
                        // Игнорируем RemotingException потому-что: 1. он может возникнуть при попытке отдать команду удалить уже
                        // удаленный объект. Например, команда на удаление была передана дважды. 2. Мы все равно больше 
                        // не сможем обращаться к серверу, когда плагин остановлен (в т.ч. и при ошибках в инициализации).
                    }
                }
            }
        }
    }
}
