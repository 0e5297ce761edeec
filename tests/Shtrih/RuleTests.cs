using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Exceptions;
using FiscalDevices;
using Xunit;

namespace Brarovo.Plugins.Tests.Shtrih
{
    public class RuleTests
    {
        [Fact]
        public void DeviceErrorGivesItsTextAndTheReceiptLeftOpenIsCancelledNextTime()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                // The sale after this injection fails with its receipt still open, which the
                // second half of the test relies on; the plug-in is expected to ask the device for
                // the error text of 0x45.
                rig.Device.InjectError(0x45, 0xFF45);
                var error = Assert.Throws<DeviceException>(() => rig.Host.Execute("cheque " + ShtrihRig.Example("shtrih-sale.json")));
                Assert.Equal("FnCloseCheckExV2 : Сумма всех типов оплаты меньше итога чека", error.Message);
                Assert.True(rig.Received("SHTRIH 6B error text: 0x45"));

                rig.Run<CashRegisterResult>("cheque " + ShtrihRig.Example("shtrih-sale.json"));
                Assert.True(rig.Received("88 cancel receipt -> ok | sale receipt cancelled"));
                Assert.Equal(55000, rig.Device.LastCheck.Total);
            }
        }

        [Fact]
        public void AnswerLeftUnacknowledgedIsAcknowledgedOnTheNextStartAndTheJobRuns()
        {
            using (var rig = new ShtrihRig())
            {
                // Set before the restart below, so that start-up finds an answer still waiting for
                // acknowledgement.
                rig.Device.ReplyPending = true;
                rig.Host.Register.Start();
                rig.Run<CashRegisterResult>("open-session");
                Assert.False(rig.Device.ReplyPending);
                Assert.True(rig.Device.ShiftOpen);
            }
        }

        [Fact]
        public void PayOutBeyondTheDrawerIsRefusedWithTheDeviceText()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                var error = Assert.Throws<DeviceException>(() => rig.Host.Execute("pay-out 10"));
                Assert.Equal("CashOutcome : Не хватает наличности в кассе", error.Message);
                Assert.Equal(0, rig.Device.CashOut);
            }
        }

        [Theory]
        [InlineData(ShtrihDevice.R2Model, "FF45 close receipt V2", "FF4A correction V2")]
        [InlineData(ShtrihDevice.PosCenterModel, "FF7B close receipt V4", "FF7C correction V4")]
        public void EachModelClosesReceiptsAndCorrectionsWithItsOwnCommands(byte model, string close, string correction)
        {
            using (var rig = new ShtrihRig(new ShtrihDevice(0, model)))
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("cheque " + ShtrihRig.Example("shtrih-marked.json"));
                rig.Run<CashRegisterResult>("correction " + ShtrihRig.Example("shtrih-marked.json"));
                Assert.True(rig.Received(close + ": payment 1 2500.00") && rig.Received(correction + ": type 0, sign 1, total 2500.00"));
            }
        }

        [Fact]
        public void TaxationSystemNotRegisteredIsRefused()
        {
            using (var rig = new ShtrihRig())
            {
                // Writes the table cell before the restart so start-up reads it; the receipt must
                // then be refused before any open-receipt command reaches the device.
                rig.Device.Tables[(18, 1, 5)] = new byte[] { 0x06 };
                rig.Host.Register.Start();
                rig.Run<CashRegisterResult>("open-session");
                var error = Assert.Throws<DeviceException>(() => rig.Host.Execute("cheque " + ShtrihRig.Example("shtrih-sale.json")));
                Assert.Contains("BasicTaxation", error.Message);
                Assert.False(rig.Received("8D open receipt"));
            }
        }
    }
}
