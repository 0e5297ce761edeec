using Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Worker
{
    /// <summary>
    /// Worker over TCP. NovitusWorker.Start hands its "baud rate" and "port name" on by position,
    /// and PortInterface reads the TCP port and the address from the same positions, so the port
    /// goes in as the baud rate and the address as the port name.
    /// </summary>
    internal class NovitusWorkerEthernet : NovitusWorkerExtended
    {
        private NovitusWorkerEthernet(string address, int port) : base(ConnectorTypeEnum.Ethernet, address, port)
        {
        }

        /// <summary>
        /// As for the COM worker: new settings always give a new worker.
        /// </summary>
        public override bool HasSettingsChanged()
        {
            return true;
        }

        internal static NovitusWorkerEthernet GetWorker(IPluginCashRegisterSettings settings)
        {
            var address = settings.HostAddress?.Value;
            var port = (int)(settings.HostPort?.Value ?? 0);
            PluginContext.Log.Info($"Connect to {address}:{port}");
            return new NovitusWorkerEthernet(address, port);
        }
    }
}
