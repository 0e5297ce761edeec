// Stand-in for the point-of-sale host program: FrontHost <plug-in dll> [Setting=Value ...], then one
// command a line on standard input; each result is printed as one JSON line after "=> ".
using System;
using System.Linq;
using System.Reflection;

namespace FrontHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: FrontHost <plug-in dll> [Setting=Value ...]");
                return 2;
            }

            var host = PluginHost.Load(Assembly.LoadFrom(args[0]));
            try
            {
                host.Start(args.Skip(1));
                Console.WriteLine("=> started " + host.Factory.Description);
            }
            catch (Exception e)
            {
                Console.WriteLine("=> " + PluginHost.ErrorJson(e));
                host.Plugin.Dispose();
                return 1;
            }

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0) continue;
                try
                {
                    Console.WriteLine("=> " + PluginHost.ToJson(host.Execute(line)));
                }
                catch (Exception e)
                {
                    Console.WriteLine("=> " + PluginHost.ErrorJson(e));
                }
            }

            host.Dispose();
            Console.WriteLine("=> stopped");
            return 0;
        }
    }
}
