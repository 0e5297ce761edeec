/*
 * Registers the plugin's cash register factory with the front host when the plugin is constructed.
 * It first logs every unit mapping from Measure, which loads that table on first use, then creates
 * the factory and keeps the registration handle in a CompositeDisposable that Dispose releases. If
 * any step throws, it logs a warning and calls PluginContext.Shutdown; only the general catch also
 * reports an error message.
 */
using System;
using System.Reactive.Disposables;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.StCashRegisterPlugin
{
	[PluginLicenseModuleId(21091718)]
	public sealed class EntryPoint : IFrontPlugin, IDisposable
	{
        private readonly StCashRegisterFactory _cashRegisterFactory;

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		public EntryPoint()
		{
			try
			{
                PluginContext.Log.Info("Загружены следующие сопоставления (Код Iiko : Код ФР) :");
                // GetAllUnits sorts the mappings by code, so they are logged in ascending code
                // order.
                foreach (var item in Measure.GetAllUnits())
                {
                    PluginContext.Log.Info(string.Format("{0,5} : {1,3}", item.Key, item.Value));
                }

                _cashRegisterFactory = new StCashRegisterFactory();

                _subscriptions.Add(PluginContext.Operations.RegisterCashRegisterFactory(_cashRegisterFactory));
			}
			catch (LicenseRestrictionException ex)
			{
				PluginContext.Log.Warn(ex.Message);
				PluginContext.Shutdown();
                // Returning here skips the success message at the end.
                return;
			}
            catch (PaymentSystemRegistrationException ex)
            {
                PluginContext.Log.Warn(string.Concat("Cash register factory: '", _cashRegisterFactory.CodeName, "' wasn't registered. Reason: ", ex.Message));
                PluginContext.Shutdown();
                return;
            }
			catch (Exception ex)
			{
				// The factory is still null if the failure came before it was created, hence the
				// null-conditional access.
				PluginContext.Log.Warn(string.Concat("Cash register factory: '", _cashRegisterFactory?.CodeName, "' wasn't registered. Reason: ", ex.Message));
                PluginContext.Operations.AddErrorMessage(ex.Message, _cashRegisterFactory?.CodeName, null);
				PluginContext.Shutdown();
                return;
			}

            PluginContext.Log.Info(string.Concat("Cash register factory: '", _cashRegisterFactory.CodeName, "' was successfully registered on server."));
        }
        
        #region IDisposable Members

        public void Dispose()
        {
            _subscriptions?.Dispose();
        }

        #endregion
    }
}
