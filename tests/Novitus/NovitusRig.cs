/*
 * Starts a NovitusDevice on loopback, loads the Novitus cash register plug-in into a PluginHost,
 * and points the plug-in at that device over Ethernet. Tests then run host commands by name and
 * check the text lines the device logged.
 */
using System;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.NovitusCashRegisterPlugin;
using Brarovo.Plugins.Tests.Solrerex;
using FiscalDevices;
using FrontHost;

namespace Brarovo.Plugins.Tests.Novitus
{
    // The Novitus stand-in on a free loopback port and the plug-in loaded and started by the host runner.
    public sealed class NovitusRig : IDisposable
    {
        public readonly NovitusDevice Device = new NovitusDevice(0);
        public readonly PluginHost Host;

        public NovitusRig(params string[] settings)
        {
            // Start has to come first: the device is built with port 0, and Device.Port, used
            // below, is only known once it listens.
            Device.Start();
            Host = PluginHost.Load(typeof(NovitusCashRegisterPlugin).Assembly);
            Host.Cashier.Name = "Anna";
            Host.Start(new[] { "ConnectionInterface=ETHERNET", "HostAddress=127.0.0.1", "HostPort=" + Device.Port }.Concat(settings));
        }

        public T Run<T>(string command) => (T)Host.Execute(command);

        public bool Received(string fragment) => Device.Lines.Any(l => l.Contains(fragment));

        public static string Example(string name) => SolrerexRig.Example(Path.Combine("novitus", name));

        public void Dispose()
        {
            Host.Dispose();
            Device.Dispose();
        }
    }
}
