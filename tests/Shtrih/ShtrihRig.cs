using System;
using System.Linq;
using Brarovo.Front.Api.StCashRegisterPlugin;
using Brarovo.Plugins.Tests.Solrerex;
using FiscalDevices;
using FrontHost;

namespace Brarovo.Plugins.Tests.Shtrih
{
    // The Shtrih stand-in on a free loopback port and the plug-in loaded and started by the host runner.
    public sealed class ShtrihRig : IDisposable
    {
        public readonly ShtrihDevice Device;
        public readonly PluginHost Host;

        public ShtrihRig(ShtrihDevice device = null, params string[] settings)
        {
            Device = device ?? new ShtrihDevice(0);
            Device.Start();
            Host = PluginHost.Load(typeof(EntryPoint).Assembly);
            Host.Start(new[] { "ConnectionType=LAN", "Address=127.0.0.1", "LanPort=" + Device.Port, "KktTrace=false" }.Concat(settings));
        }

        public T Run<T>(string command) => (T)Host.Execute(command);

        public bool Received(string fragment) => Device.Lines.Any(c => c.Contains(fragment));

        public static string Example(string name) => SolrerexRig.Example(name);

        /// <summary>
        /// The host is disposed before the device it is connected to.
        /// </summary>
        public void Dispose()
        {
            Host.Dispose();
            Device.Dispose();
        }
    }
}
