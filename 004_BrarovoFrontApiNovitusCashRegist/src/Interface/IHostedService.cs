/*
 * Contract for a service with a Start and Stop lifecycle.
 */
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface
{
    internal interface IHostedService
    {
        void Start();

        void Stop();
    }
}
