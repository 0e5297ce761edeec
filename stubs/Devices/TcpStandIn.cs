// Shared plumbing of the device stand-ins (not a stand-in itself): a TCP listener on every IPv4
// address of one port, so that 127.0.0.1 and 127.0.0.2 both reach it, serving one connection at a
// time on a background thread, and a log of the lines it printed.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FiscalDevices
{
    public abstract class TcpStandIn : IDisposable
    {
        private readonly List<string> _log = new List<string>();
        private TcpListener _listener;
        private Thread _thread;

        /// <param name="port">0 picks a free port.</param>
        protected TcpStandIn(int port)
        {
            Port = port;
        }

        /// <summary>The port listened on; the chosen one after Start when 0 was given.</summary>
        public int Port { get; private set; }

        /// <summary>The lines printed so far, one per exchange.</summary>
        public string[] Lines
        {
            get { lock (_log) return _log.ToArray(); }
        }

        public void Start()
        {
            _listener = Listen(Port);
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _thread = new Thread(AcceptLoop) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        public void Stop()
        {
            _listener?.Stop();
            _thread?.Join(3000);
            _listener = null;
            _thread = null;
        }

        public void Dispose() => Stop();

        /// <summary>Serves one accepted connection; closing it is done by the caller.</summary>
        protected abstract void Serve(TcpClient client);

        protected void Print(string line)
        {
            lock (_log) _log.Add(line);
            Console.WriteLine(line);
        }

        private static TcpListener Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            return listener;
        }

        private void AcceptLoop()
        {
            var listener = _listener;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // Stop closed the listener
                }

                using (client)
                {
                    try
                    {
                        client.ReceiveTimeout = 3000;
                        client.SendTimeout = 5000;
                        Serve(client);
                    }
                    catch (Exception e)
                    {
                        Print($"{GetType().Name}: connection failed: {e.Message}");
                    }
                }
            }
        }
    }
}
