using System.Linq;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Exceptions;
using FiscalDevices;
using Xunit;

namespace Brarovo.Plugins.Tests.Solrerex
{
    public class JobTests
    {
        [Fact]
        public void StartReadsTheDeviceAndStopReleasesIt()
        {
            // No using block here, since the device state is read again after Dispose to see that
            // stopping sets it back to Idle.
            var rig = new SolrerexRig();
            Assert.Equal(State.Ready, rig.Host.Register.GetDeviceInfo().State);
            // Start must already have asked the device for printer and version information.
            Assert.True(rig.Received("<GET PRINTER=\"?\" />") && rig.Received("<GET VER=\"?\" />"));
            rig.Dispose();
            Assert.Equal(State.Idle, rig.Host.Register.GetDeviceInfo().State);
        }

        [Fact]
        public void SaleReceiptWithDiscountAndTwoTaxRates()
        {
            using (var rig = new SolrerexRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                var result = rig.Run<CashRegisterResult>("cheque " + SolrerexRig.Example("sale.json"));

                // The fiscal document number and fiscal sign come back through DocumentNumber and
                // TruncatedCardNumber.
                Assert.Equal(rig.Device.FdNumber.ToString(), result.DocumentNumber);
                Assert.Equal(rig.Device.LastFiscalSign, result.TruncatedCardNumber);
                Assert.True(rig.Received("TAX=\"1\"") && rig.Received("TAX=\"2\" UNIT=\"11\""));
                Assert.True(rig.Received("Скидка 30.00"));
                // 300 in cash goes as PA=30000 and 250 by the second type as PB=25000; together
                // they make the 55000 in ShiftSums[1], while TotalCash reports only the 300 of
                // cash.
                Assert.True(rig.Received("<DO CHECK=\"PAY\" PA=\"30000\" PB=\"25000\""));
                Assert.Equal(55000, rig.Device.ShiftSums[1].Total);
                Assert.Equal(300m, result.TotalCash);
            }
        }

        [Fact]
        public void RefundReceiptTakesCashOut()
        {
            using (var rig = new SolrerexRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("pay-in 500");
                // The drawer holds 500 after the pay-in; the refund takes out 150, leaving the 350
                // read back.
                var result = rig.Run<CashRegisterResult>("cheque " + SolrerexRig.Example("refund.json"));

                Assert.True(rig.Received("<DO CHECK=\"OPEN\" TYPE=\"2\""));
                Assert.Equal(350m, result.TotalCash);
            }
        }

        [Fact]
        public void OpenShiftThenAskWhenAlreadyOpen()
        {
            using (var rig = new SolrerexRig())
            {
                var result = rig.Run<CashRegisterResult>("open-session");
                Assert.True(rig.Device.ShiftOpen);
                Assert.Equal(rig.Device.FdNumber.ToString(), result.DocumentNumber);

                // A second open-session opens no new shift: the user is shown a message instead
                // and the shift number stays at 1.
                rig.Run<CashRegisterResult>("open-session");
                Assert.Contains(rig.Host.View.Shown, s => s.Contains("смена уже отрыта"));
                Assert.Equal(1, rig.Device.ShiftNumber);
            }
        }

        [Fact]
        public void XReport()
        {
            using (var rig = new SolrerexRig())
            {
                // No open-session first: the X report is asked for with no shift open.
                rig.Run<CashRegisterResult>("x-report");
                Assert.True(rig.Received("<MAKE REPORT=\"X\" />"));
            }
        }

        [Fact]
        public void ZReportClosesTheShift()
        {
            using (var rig = new SolrerexRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("z-report");
                Assert.False(rig.Device.ShiftOpen);
                Assert.True(rig.Received("<DO SHIFT=\"CLOSE\" />"));
            }
        }

        [Fact]
        public void CashIn()
        {
            using (var rig = new SolrerexRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                var result = rig.Run<CashRegisterResult>("pay-in 12.345");
                // 12.345 is sent as +1234, not +1235, and the drawer reads back 12.34.
                Assert.True(rig.Received("<ADD CASH=\"+1234\" />"));
                Assert.Equal(12.34m, result.TotalCash);
            }
        }

        [Fact]
        public void CashOut()
        {
            using (var rig = new SolrerexRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("pay-in 100");
                var result = rig.Run<CashRegisterResult>("pay-out 50.5");
                // Pay-outs carry a minus sign: 50.5 becomes -5050, and 100 - 50.5 leaves 49.5 in
                // the drawer.
                Assert.True(rig.Received("<ADD CASH=\"-5050\" />"));
                Assert.Equal(49.5m, result.TotalCash);
            }
        }

        [Fact]
        public void PrintTextWithQrCodeAndBarcode()
        {
            using (var rig = new SolrerexRig())
            {
                rig.Run<CashRegisterResult>("print " + SolrerexRig.Example("text.xml"));
                // The & in the URL reaches the device escaped as &amp;, as XML requires.
                Assert.True(rig.Received("<ADD BAR=\"9\" X=\"0\" Y=\"4\" ALIGN=\"1\"><VAL>https://example.org/order?id=42&amp;t=1</VAL>"));
                Assert.True(rig.Received("<ADD BAR=\"2\" X=\"2\" Y=\"5\"><VAL>4600000000008</VAL>"));
                Assert.True(rig.Received("<PAGECUT />"));
                // Single checks that the greeting line is sent exactly once.
                Assert.Single(rig.Device.Commands, c => c.Contains("Добро пожаловать"));
            }
        }

        [Fact]
        public void DrawerOpensAndReportsState()
        {
            using (var rig = new SolrerexRig())
            {
                // drawer-state reports true right after the drawer is opened and false on the next
                // query.
                rig.Run<string>("drawer");
                Assert.True(rig.Run<bool>("drawer-state"));
                Assert.False(rig.Run<bool>("drawer-state"));
            }
        }

        [Fact]
        public void MarkingCodeCheck()
        {
            using (var rig = new SolrerexRig())
            {
                var result = rig.Run<CheckFfd12MarkingResult>("marking 0104600000000008215ABC\u001d93ABCD");
                // A marking check must test the code and then reset marking on the device; with no
                // refusal set, the result is local result 3 and item status 1, with no online
                // error and an empty description.
                Assert.True(rig.Received("<DO MARK=\"TEST\"") && rig.Received("<DO MARK=\"RESET\" />"));
                Assert.Equal(3, result.LocalValidateResult);
                Assert.Equal(1, result.ItemStatusCode);
                Assert.False(result.IsOnlineValidationError);
                Assert.Empty(result.OnlineValidationErrorDescription);

                rig.Device.MarkRefusal = 452;
                result = rig.Run<CheckFfd12MarkingResult>("marking 0104600000000008215ABC\u001d93ABCD");
                Assert.True(result.IsOnlineValidationError);
                Assert.Contains("временно заблокирована", result.OnlineValidationErrorDescription);
            }
        }

        [Fact]
        public void CorrectionReceipt()
        {
            using (var rig = new SolrerexRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                var fd = rig.Device.FdNumber;
                var result = rig.Run<CashRegisterResult>("correction " + SolrerexRig.Example("correction.json"));
                // The correction is a closed fiscal document that the next job leaves as it is.
                Assert.Null(rig.Device.Document);
                // The correction takes exactly one new fiscal document number.
                Assert.Equal(fd + 1, rig.Device.FdNumber);
                Assert.Equal(500m, result.TotalCash);
                rig.Run<CashRegisterResult>("x-report");
                Assert.Equal(1, rig.Device.CorrectionSums[1].Count);
                Assert.True(rig.Received("<DO CHECK=\"CORR\" TYPE=\"1\" TAX=\"0\""));
                Assert.True(rig.Received("<T1178>2026-12-01</T1178>"));
                // The cash of 600 is cut to the item total of 500.
                Assert.True(rig.Received("<DO CHECK=\"PAY\" PA=\"50000\""));
            }
        }

        [Fact]
        public void StatusAndRegisterData()
        {
            using (var rig = new SolrerexRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("pay-in 10");
                // Status is asked for with a shift open and 10 in the drawer.
                var status = rig.Run<CashRegisterStatus>("status");
                Assert.Equal(0, status.ErrorCode);
                Assert.Equal(1, status.SessionStatus);
                Assert.Equal(rig.Device.Serial, status.SerialNumber);

                // The data job returns the drawer cash and puts the FN number into BankTerminalId.
                var data = rig.Run<CashRegisterResult>("data");
                Assert.Equal(10m, data.TotalCash);
                Assert.Equal(rig.Device.FnNumber, data.BankTerminalId);
            }
        }

        [Fact]
        public void DirectIoPrintsLastReceiptAndSetsTime()
        {
            using (var rig = new SolrerexRig())
            {
                // PrintLastCheque must return an OK key and leave <PRINT /> as the last command
                // sent.
                var print = rig.Run<DirectIoResult>("direct-io PrintLastCheque");
                Assert.True(print.ResultData.ContainsKey("OK"));
                Assert.Equal("<PRINT />", rig.Device.Commands.Last());

                rig.Run<DirectIoResult>("direct-io SetDateTime");
                Assert.StartsWith("<SET DATE=", rig.Device.Commands.Last());
            }
        }

        [Fact]
        public void DriverParametersAndQueryInfo()
        {
            using (var rig = new SolrerexRig(new SolrerexDevice(0) { Paper = 57 }))
            {
                var parameters = rig.Run<CashRegisterDriverParameters>("driver-params");
                Assert.Equal((42, 21, 16), (parameters.Font0Width, parameters.Font1Width, parameters.Font2Width));
                // query-info lists PrintLastCheque as its one direct-IO command.
                Assert.Equal("PrintLastCheque", rig.Run<QueryInfoResult>("query-info").Commands.Single().Code);
            }
        }

        [Fact]
        public void ErrorReplyBecomesDeviceExceptionWithItsCode()
        {
            using (var rig = new SolrerexRig())
            {
                var error = Assert.Throws<DeviceException>(() => rig.Host.Execute("cheque " + SolrerexRig.Example("refund.json")));
                Assert.Equal(21, error.ErrorCode);
                Assert.Equal("Операция ФН невыполнима: смена закрыта", error.Message);
            }
        }

        [Fact]
        public void StartRefusesBadConnectionSettings()
        {
            using (var device = new SolrerexDevice(0))
            {
                device.Start();
                // Each address is tried with a fresh host; every attempt must throw and leave the
                // register Idle.
                foreach (var address in new[] { "127.0.0.1", "printer", "" })
                {
                    var host = FrontHost.PluginHost.Load(typeof(Brarovo.Front.Api.BrariTec.SolrerexPlugin).Assembly);
                    Assert.Throws<DeviceException>(() => host.Start(new[] { "ConnectionType=LAN", "Address=" + address, "LanPort=" + device.Port }));
                    Assert.Equal(State.Idle, host.Register.GetDeviceInfo().State);
                }

                // None of the refused starts sends a command to the device.
                Assert.Empty(device.Commands);
            }
        }
    }
}
