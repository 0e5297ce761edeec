/*
 * Drives the Shtrih plug-in end to end through ShtrihRig. Each test runs host commands such as
 * open-session, cheque, pay-in or print, then checks the device's state, its logged protocol
 * lines, its printed lines and the result object. Most tests open a shift before receipts and cash
 * moves. The device counts amounts in kopecks, so 12.34 becomes 1234.
 */
using System.Linq;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using FiscalDevices;
using Xunit;

namespace Brarovo.Plugins.Tests.Shtrih
{
    public class JobTests
    {
        [Fact]
        public void StartReadsModelFontsAndTaxSystemsAndStopReleasesTheDevice()
        {
            // The rig is built with no device and two font settings. Starting it reads the device
            // type, the parameters of font 7 and table 18 row 1 field 5, and leaves the register
            // Ready.
            var rig = new ShtrihRig(null, "Font0Set=5", "Font2Set=2");
            Assert.Equal(State.Ready, rig.Host.Register.GetDeviceInfo().State);
            Assert.True(rig.Received("FC device type") && rig.Received("26 font parameters: font 7") && rig.Received("table 18 row 1 field 5"));
            var parameters = rig.Run<CashRegisterDriverParameters>("driver-params");
            Assert.Equal((64, 48, 24), (parameters.Font0Width, parameters.Font1Width, parameters.Font2Width));
            // Dispose is called directly rather than through using, so the host can still be asked
            // for its state afterwards and must report Idle.
            rig.Dispose();
            Assert.Equal(State.Idle, rig.Host.Register.GetDeviceInfo().State);
        }

        [Fact]
        public void SaleReceiptWithDiscountTwoTaxRatesAndWeighedItem()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                var result = rig.Run<CashRegisterResult>("cheque " + ShtrihRig.Example("shtrih-sale.json"));

                var check = rig.Device.LastCheck;
                // Totals are in kopecks: 270.00 + 280.00 = 550.00 is 55000, paid as 300.00 in the
                // first payment slot and 250.00 in the second. TotalCash below matches the first,
                // 300.
                Assert.Equal((0, 55000L, 30000L, 25000L), (check.Type, check.Total, check.Paid[0], check.Paid[1]));
                // The 30.00 discount, 10 percent of 300.00, goes into the coffee price, 2 × 135.00
                // = 270.00, and is also printed as its own line. The two lines carry different tax
                // bytes.
                Assert.True(rig.Received("\"Кофе\" 2.000 x 135.00 = 270.00, tax 0x01") && rig.Received("\"Сыр\" 0.350 x 800.00 = 280.00, tax 0x02"));
                // After the cashier name tag, each line sends its measure tag: 0 for the piece
                // item and 11 for the weighed 0.350 of cheese.
                Assert.Equal(new[] { "1021=\"Кассир\"", "2108=0", "2108=11" }, check.Tlvs);
                Assert.Contains("  * Скидка 30.00 р. (10.00%)", rig.Device.Printed);
                Assert.Equal(rig.Device.FdNumber.ToString(), result.DocumentNumber);
                Assert.Equal(300m, result.TotalCash);
            }
        }

        [Fact]
        public void LineWhoseSumIsNotQuantityTimesPriceGoesInTwoAndTheReceiptCloses()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("cheque " + ShtrihRig.Example("shtrih-uneven-discount.json"));

                // The two parts add up to 320.00, which three items at one price can't reach: 3 ×
                // 106.67 is 320.01 and 3 × 106.66 is 319.98. So the line goes in as 2 × 106.67
                // plus 1 × 106.66.
                Assert.True(rig.Received("\"Пирог\" 2.000 x 106.67 = 213.34") && rig.Received("\"Пирог\" 1.000 x 106.66 = 106.66"));
                // Total and cash paid still agree at 370.00, so the split leaves the receipt able
                // to close.
                Assert.Equal((37000L, 37000L), (rig.Device.LastCheck.Total, rig.Device.LastCheck.Paid[0]));
            }
        }

        [Fact]
        public void RefundReceiptTakesCashOut()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                // Cash is paid in first so the refund has cash to take out: 500 goes in and 350 is
                // left after the refund.
                rig.Run<CashRegisterResult>("pay-in 500");
                var result = rig.Run<CashRegisterResult>("cheque " + ShtrihRig.Example("refund.json"));

                Assert.True(rig.Received("8D open receipt: sale refund") && rig.Received("income refund \"Кофе\""));
                Assert.Equal(350m, result.TotalCash);
            }
        }

        [Fact]
        public void ReceiptWithMarkingCodeChecksAcceptsAndBindsIt()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("cheque " + ShtrihRig.Example("shtrih-marked.json"));

                // Only the text before the first colon is kept, so lines compare by command name
                // without their details.
                var lines = rig.Device.Lines.Select(l => l.Split(':')[0]).ToList();
                var check = lines.IndexOf("SHTRIH FF61 check marking code");
                // Right after the check come, in this order, the accept, the sale operation, its
                // TLV and the binding of the code to the receipt.
                Assert.Equal(new[] { "SHTRIH FF69 accept marking code", "SHTRIH FF46 operation V2", "SHTRIH FF4D TLV", "SHTRIH FF67 add marking code" },
                    lines.Skip(check + 1).Take(4));
                Assert.Equal("0104600000000008215ABC\u001d93ABCD", rig.Device.LastCheck.Marks.Single());
            }
        }

        [Fact]
        public void OpenShiftThenTellWhenAlreadyOpen()
        {
            using (var rig = new ShtrihRig())
            {
                var result = rig.Run<CashRegisterResult>("open-session");
                Assert.True(rig.Device.ShiftOpen);
                Assert.True(rig.Received("table 2 row 30 field 2 = \"Кассир\""));
                Assert.Equal(rig.Device.FdNumber.ToString(), result.DocumentNumber);

                rig.Run<CashRegisterResult>("open-session");
                // The second open-session opens no new shift: it shows a message in the host view,
                // and the shift number stays 1.
                Assert.Contains(rig.Host.View.Shown, s => s.Contains("Смена на ККТ уже открыта"));
                Assert.Equal(1, rig.Device.ShiftNumber);
            }
        }

        [Fact]
        public void XReport()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("x-report");
                Assert.True(rig.Received("SHTRIH 40 X report"));
            }
        }

        [Fact]
        public void ZReportClosesTheShift()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("z-report");
                Assert.False(rig.Device.ShiftOpen);
                Assert.True(rig.Received("SHTRIH 41 Z report"));
            }
        }

        [Fact]
        public void CashIn()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                var result = rig.Run<CashRegisterResult>("pay-in 12.34");
                // 12.34 reaches the device as 1234 kopecks, and TotalCash gives the register cash
                // after the pay-in.
                Assert.Equal((1234L, 12.34m), (rig.Device.CashIn, result.TotalCash.Value));
            }
        }

        [Fact]
        public void CashOut()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("pay-in 100");
                var result = rig.Run<CashRegisterResult>("pay-out 50.5");
                // 50.50 goes out as 5050 kopecks, and the cash left is 100 − 50.5 = 49.5.
                Assert.Equal((5050L, 49.5m), (rig.Device.CashOut, result.TotalCash.Value));
            }
        }

        [Fact]
        public void PrintTextWithQrCodeAndBarcode()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("print " + ShtrihRig.Example("text.xml"));
                // Printed lines follow the order of the XML document. The separator is 48 dashes,
                // and the QR code, the barcode and the cut come out as marker lines.
                Assert.Equal(new[] { "Добро пожаловать", new string('-', 48), "Заказ 42", "[QR] https://example.org/order?id=42&t=1",
                    "[EAN13] 460000000000", "Спасибо", "[CUT]" }, rig.Device.Printed);
                Assert.True(rig.Received("font 5 flags 0x02 \"Добро пожаловать\"") && rig.Received("SHTRIH 48 end non-fiscal document"));
            }
        }

        [Fact]
        public void DrawerOpensAndReportsState()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<string>("drawer");
                Assert.True(rig.Received("28 open drawer: drawer 0"));
                // The drawer reads as open on the first query after the drawer command and as
                // closed on the next.
                Assert.True(rig.Run<bool>("drawer-state"));
                Assert.False(rig.Run<bool>("drawer-state"));
            }
        }

        [Fact]
        public void MarkingCodeCheck()
        {
            using (var rig = new ShtrihRig())
            {
                var result = rig.Run<CheckFfd12MarkingResult>("marking 0104600000000008215ABC\u001d93ABCD");
                Assert.True(rig.Received("FF61 check marking code") && rig.Received("FF69 accept marking code: reject"));
                // For a code the device rejects, the result carries the local and online
                // validation codes and the item status as reported, with no online validation
                // error.
                Assert.Equal((3, 15, 1, false), (result.LocalValidateResult, result.OnlineValidateResult.Value, result.ItemStatusCode.Value,
                    result.IsOnlineValidationError));
            }
        }

        [Fact]
        public void CorrectionReceipt()
        {
            using (var rig = new ShtrihRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                var result = rig.Run<CashRegisterResult>("correction " + ShtrihRig.Example("correction.json"));

                var check = rig.Device.LastCheck;
                // The correction flag on the stored check and the open-receipt log line both mark
                // the document as a correction receipt.
                Assert.True(check.Correction && rig.Received("8D open receipt: correction, type 0x80"));
                // The cash of 600 is cut to the item total of 500; without VAT the sum is its own VAT field.
                Assert.True(rig.Received("type 0, sign 1, total 500.00, cash 500.00") && rig.Received("VAT 0.00/0.00/0.00/500.00"));
                // The first TLV is not checked. The second must be 1173 with value 0, and the
                // third only needs tag 1174, whatever its value.
                Assert.Equal("1173=0", check.Tlvs[1]);
                Assert.StartsWith("1174=", check.Tlvs[2]);
                Assert.Equal(500m, result.TotalCash);
            }
        }

        [Theory]
        [InlineData(ShtrihDevice.R2Model)]
        [InlineData(ShtrihDevice.PosCenterModel)]
        public void StatusAndRegisterData(byte model)
        {
            // The same checks run once for each model, and the plug-in serves each model through a
            // different driver.
            using (var rig = new ShtrihRig(new ShtrihDevice(0, model)))
            {
                rig.Run<CashRegisterResult>("open-session");
                rig.Run<CashRegisterResult>("pay-in 10");
                var status = rig.Run<CashRegisterStatus>("status");
                Assert.Equal((0, 1, 1), (status.ErrorCode, status.SessionStatus, status.SessionNumber.Value));
                Assert.Equal(rig.Device.Serial.ToString(), status.SerialNumber);

                var data = rig.Run<CashRegisterResult>("data");
                Assert.Equal(10m, data.TotalCash);
                // The register data carries the FN number in BankTerminalId.
                Assert.Equal(rig.Device.FnNumber, data.BankTerminalId);
            }
        }

        [Fact]
        public void DirectIoPrintsCopyAndSetsTheClock()
        {
            using (var rig = new ShtrihRig())
            {
                var copy = rig.Run<DirectIoResult>("direct-io PrintLastCheque");
                // PrintLastCheque answers with an OK key and sends the 8C command.
                Assert.True(copy.ResultData.ContainsKey("OK") && rig.Received("SHTRIH 8C"));

                rig.Run<DirectIoResult>("direct-io SetDateTime");
                // SetDateTime sends the set date, confirm date and set time commands. Received
                // checks only that each one was logged, not their order.
                Assert.True(rig.Received("22 set date") && rig.Received("23 confirm date") && rig.Received("21 set time"));
                Assert.Contains(rig.Run<QueryInfoResult>("query-info").Commands, c => c.Code == "CancelFnDocument");
            }
        }
    }
}
