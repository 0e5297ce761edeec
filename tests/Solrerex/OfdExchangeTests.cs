/*
 * Checks that the Solrerex plug-in relays data the device has waiting for an outside server during
 * ordinary jobs: a waiting OFD document or OISM notice during a receipt, and a key update with OKP
 * when a shift opens. An OfdServer on a free port stands in for that server and counts the
 * messages it gets, and the device is given that port. The last test points the device at a port
 * where nothing listens and expects the receipt to finish anyway, with the failure written to the
 * console.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Brarovo.Front.Api.Data.Device.Results;
using FiscalDevices;
using Xunit;

namespace Brarovo.Plugins.Tests.Solrerex
{
    public class OfdExchangeTests
    {
        [Fact]
        public void ReceiptRelaysWaitingOfdDocumentAndLoadsTheAnswer()
        {
            using (var server = new OfdServer(0))
            {
                server.Start();
                using (var rig = new SolrerexRig(new SolrerexDevice(0, pendingOfd: 1, serverPort: server.Port)))
                {
                    // The expected message is built up front from the device's first waiting
                    // document, so it can be compared with what the server received.
                    var sent = SolrerexDevice.MakeDocument("OFD", rig.Device.Ofd.First);
                    rig.Run<CashRegisterResult>("open-session");
                    rig.Run<CashRegisterResult>("cheque " + SolrerexRig.Example("sale.json"));

                    Assert.Equal(1, server.Messages);
                    Assert.Equal(sent, server.LastMessage);
                    // After relaying, nothing is pending and the server's answer has been loaded
                    // into the device once.
                    Assert.Equal((0, 1), (rig.Device.PendingOfd, rig.Device.Ofd.Loaded));
                }
            }
        }

        [Fact]
        public void ReceiptRelaysWaitingOismNotice()
        {
            using (var server = new OfdServer(0))
            {
                server.Start();
                using (var rig = new SolrerexRig(new SolrerexDevice(0, pendingOism: 1, serverPort: server.Port)))
                {
                    rig.Run<CashRegisterResult>("open-session");
                    rig.Run<CashRegisterResult>("cheque " + SolrerexRig.Example("sale.json"));

                    Assert.Equal(1, server.Messages);
                    Assert.Equal((0, 1), (rig.Device.PendingOism, rig.Device.Oism.Loaded));
                }
            }
        }

        [Fact]
        public void ShiftOpenExchangesKeysWithOkp()
        {
            using (var server = new OfdServer(0))
            {
                server.Start();
                using (var rig = new SolrerexRig(new SolrerexDevice(0, okpUpdate: true, serverPort: server.Port)))
                {
                    rig.Run<CashRegisterResult>("open-session");

                    Assert.Equal(1, server.Messages);
                    Assert.Equal(0, rig.Device.OkpNeedUpdate);
                    Assert.True(rig.Device.ShiftOpen);
                }
            }
        }

        [Fact]
        public void ServerThatDoesNotAnswerIsReportedAndTheReceiptStillEnds()
        {
            // Binding to port 0 gets a free port from the system; stopping the listener at once
            // leaves nothing listening on that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var deadPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var output = Console.Out;
            var log = new StringWriter();
            using (var rig = new SolrerexRig(new SolrerexDevice(0, pendingOfd: 1, serverPort: deadPort)))
            {
                rig.Run<CashRegisterResult>("open-session");
                // Console output is captured only around the receipt, where the failed exchange
                // gets logged.
                Console.SetOut(log);
                try
                {
                    var result = rig.Run<CashRegisterResult>("cheque " + SolrerexRig.Example("sale.json"));
                    Assert.Equal(rig.Device.FdNumber.ToString(), result.DocumentNumber);
                }
                finally
                {
                    // Restored in finally so that a failing assertion does not leave Console.Out
                    // pointing at the StringWriter for later tests.
                    Console.SetOut(output);
                }

                // The document stays pending because it was never delivered.
                Assert.Equal(1, rig.Device.PendingOfd);
                Assert.Contains($"SendDataToOfd (SolrerexException)", log.ToString());
                Assert.Contains($"127.0.0.1:{deadPort}", log.ToString());
            }
        }
    }
}
