using Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Worker
{
    /// <summary>
    /// A worker that knows the settings it was built from, so the connection manager can tell
    /// whether new settings need a new worker.
    /// </summary>
    internal abstract class NovitusWorkerExtended : NovitusWorker
    {
        protected NovitusWorkerExtended(ConnectorTypeEnum connectorType, string comPort, int baudRate)
            : base(connectorType, comPort, baudRate)
        {
        }

        public abstract bool HasSettingsChanged();

        /// <summary>
        /// The device is restarted (Stop, then Start with a new worker) when the settings changed.
        /// </summary>
        public bool RestartRequired()
        {
            return HasSettingsChanged();
        }
    }
}
