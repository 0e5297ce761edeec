// Console entry of the plain device stand-ins:
//   mono FiscalDevices.exe solrerex PORT [--server PORT] [--ofd N] [--oism N] [--okp] [--ver X.Y.Z]
//                                        [--tax 0,2] [--mark-ext N] [--seconds N]
//   mono FiscalDevices.exe ofd PORT [--seconds N]
//   mono FiscalDevices.exe shtrih PORT [MODEL] [--name TEXT] [--seconds N]   (MODEL: number, r2, poscenter)
//   mono FiscalDevices.exe novitus PORT [--seconds N]
// Prints "listening on PORT" and runs until Ctrl+C, or for N seconds with --seconds.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace FiscalDevices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var options = new Dictionary<string, string>();
            for (var i = 2; i < args.Length; i++)
            {
                var hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--");
                options[args[i]] = hasValue ? args[++i] : "";
            }

            string Option(string name, string fallback) => options.TryGetValue(name, out var v) ? v : fallback;

            TcpStandIn device = null;
            if (args.Length >= 2 && int.TryParse(args[1], out var port))
            {
                switch (args[0].ToLowerInvariant())
                {
                    case "solrerex":
                        device = new SolrerexDevice(port, int.Parse(Option("--ofd", "0")), int.Parse(Option("--oism", "0")),
                            options.ContainsKey("--okp"), int.Parse(Option("--server", "0")))
                        {
                            Version = Option("--ver", "1.3.2"),
                            TaxSystems = Option("--tax", "0"),
                            MarkExt = int.Parse(Option("--mark-ext", "0"))
                        };
                        break;
                    case "ofd":
                        device = new OfdServer(port);
                        break;
                    case "shtrih":
                        var model = args.Length > 2 && !args[2].StartsWith("--") ? ShtrihDevice.ParseModel(args[2]) : ShtrihDevice.R2Model;
                        device = model == null ? null : new ShtrihDevice(port, model.Value, Option("--name", null));
                        break;
                    case "novitus":
                        device = new NovitusDevice(port);
                        break;
                }
            }

            if (device == null)
            {
                Console.Error.WriteLine("usage: FiscalDevices.exe solrerex PORT [--server PORT] [--ofd N] [--oism N] [--okp] " +
                                        "[--ver X.Y.Z] [--tax 0,2] [--mark-ext N] [--seconds N]");
                Console.Error.WriteLine("       FiscalDevices.exe ofd PORT [--seconds N]");
                Console.Error.WriteLine("       FiscalDevices.exe shtrih PORT [MODEL: number, r2, poscenter] [--name TEXT] [--seconds N]");
                Console.Error.WriteLine("       FiscalDevices.exe novitus PORT [--seconds N]");
                return 2;
            }

            using (device)
            {
                device.Start();
                Console.WriteLine($"listening on {device.Port}");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                var seconds = int.Parse(Option("--seconds", "0"));
                stop.WaitOne(seconds > 0 ? seconds * 1000 : Timeout.Infinite);
            }

            return 0;
        }
    }
}
