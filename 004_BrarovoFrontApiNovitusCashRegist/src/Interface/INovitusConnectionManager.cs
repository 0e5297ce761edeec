/*
 * Contract that exposes a Novitus worker both as a property and through a getter method, plus a
 * check for whether a restart is required.
 */
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Worker;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface
{
    internal interface INovitusConnectionManager
    {
        NovitusWorkerExtended NovitusWorkerExtended { get; }

        NovitusWorkerExtended GetNovitusWorker();

        bool RestartRequired();
    }
}
