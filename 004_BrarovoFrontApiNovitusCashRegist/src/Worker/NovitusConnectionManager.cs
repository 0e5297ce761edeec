/*
 * Picks the worker that talks to the cash register, an Ethernet or a COM one, from the plugin's
 * connection settings. GetNovitusWorker stores the worker it gets in NovitusWorkerExtended, so
 * RestartRequired asks that stored worker and answers true until GetNovitusWorker has run once.
 */
using System.Linq;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Worker
{
    internal class NovitusConnectionManager : INovitusConnectionManager
    {
        private readonly IPluginCashRegisterSettings _pluginCashRegisterSettings;

        public NovitusConnectionManager(IPluginCashRegisterSettings pluginCashRegisterSettings)
        {
            _pluginCashRegisterSettings = pluginCashRegisterSettings;
        }

        public NovitusWorkerExtended NovitusWorkerExtended { get; private set; }

        public NovitusWorkerExtended GetNovitusWorker()
        {
            // Each call replaces the stored worker with whatever the matching GetWorker returns.
            return !IsEthernetConnection() 
                ? NovitusWorkerExtended = NovitusWorkerCom.GetWorker(_pluginCashRegisterSettings)
                : NovitusWorkerExtended = NovitusWorkerEthernet.GetWorker(_pluginCashRegisterSettings);
        }

        public bool RestartRequired()
        {
            return NovitusWorkerExtended?.RestartRequired() ?? true;
        }

        private bool IsEthernetConnection()
        {
            // Ethernet only when a device is both default and named ETHERNET; anything else,
            // including no devices, means COM.
            return _pluginCashRegisterSettings.ConnectionInterface.Values.Any(device => device.IsDefault &&
                                                                                        device.Name.EqualsEnum(ConnectionType.ETHERNET));
        }
    }
}
