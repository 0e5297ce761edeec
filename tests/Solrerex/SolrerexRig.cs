using System;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.BrariTec;
using FiscalDevices;
using FrontHost;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Plugins.Tests.Solrerex
{
    // The Solrerex stand-in on a free loopback port and the plug-in loaded and started by the host runner.
    public sealed class SolrerexRig : IDisposable
    {
        public readonly SolrerexDevice Device;
        public readonly PluginHost Host;

        public SolrerexRig(SolrerexDevice device = null, params string[] settings)
        {
            Device = device ?? new SolrerexDevice(0);
            Device.Start();
            Host = PluginHost.Load(typeof(SolrerexPlugin).Assembly);
            // Extra settings follow the LAN defaults in the list.
            Host.Start(new[] { "ConnectionType=LAN", "Address=127.0.0.2", "LanPort=" + Device.Port }.Concat(settings));
        }

        public T Run<T>(string command) => (T)Host.Execute(command);

        public bool Received(string fragment) => Device.Commands.Any(c => c.Contains(fragment));

        public static string Example(string name)
        {
            // Walks up from the test output directory to the first folder holding
            // BrarovoPlugins.sln and takes the example from stubs/FrontHost/examples there, so the
            // solution file must sit in an ancestor of the base directory.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "BrarovoPlugins.sln"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs", "FrontHost", "examples", name);
        }

        public void Dispose()
        {
            Host.Dispose();
            Device.Dispose();
        }
    }
}
