using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.NovitusCashRegisterPlugin;
using FiscalDevices;
using Xunit;

namespace Brarovo.Plugins.Tests.Novitus
{
    public class JobTests
    {
        /// <summary>
        /// Order id the NIP test presses the button on before it prints sale.json, so the NIP
        /// stored for this order is the one expected on that receipt.
        /// </summary>
        private const string SaleOrder = "40000000-0000-0000-0000-000000000001";

        /// <summary>
        /// Reads the example file as a ChequeTask, which also registers its products and its order
        /// with the host, then runs it on the register and gives back the register's result.
        /// </summary>
        private static CashRegisterResult Cheque(NovitusRig rig, string file) =>
            rig.Run<CashRegisterResult>("cheque " + NovitusRig.Example(file));

        /// <summary>
        /// Start must put the device in silent error mode and read its general device info, and
        /// must leave exactly one registered factory and one payment-screen button captioned NIP;
        /// disposing the rig must then disable the register and take both away again.
        /// </summary>
        [Fact]
        public void StartReadsTheDeviceAndDisposeUnregistersFactoryAndButton()
        {
            var rig = new NovitusRig();
            Assert.Equal(State.WorkingNormal, rig.Host.Register.GetDeviceInfo().State);
            Assert.True(rig.Received("<error action=\"set\" value=\"silent\"") && rig.Received("<deviceinfo action=\"general\""));
            Assert.Single(rig.Host.Operations.Factories);
            Assert.Equal("NIP", rig.Host.Operations.Buttons.Single().Caption);

            rig.Dispose();
            Assert.Equal(State.Disabled, rig.Host.Register.GetDeviceInfo().State);
            Assert.Empty(rig.Host.Operations.Factories);
            Assert.Empty(rig.Host.Operations.Buttons);
        }

        /// <summary>
        /// Opening a shift logs the rig's cashier in on the device under that name, and the session
        /// id the host gets is the device's unique number.
        /// </summary>
        [Fact]
        public void OpenShiftLogsTheCashierIn()
        {
            using (var rig = new NovitusRig())
            {
                var result = rig.Run<CashRegisterResult>("open-session");
                Assert.True(rig.Device.CashierLogged);
                Assert.Equal("Anna", rig.Device.CashierName);
                Assert.Equal(rig.Device.UniqueNo, result.SessionId);
            }
        }

        /// <summary>
        /// The sale's two priced lines land in the first two Ptu totals, 21 + 9.5 = 30.50 sales;
        /// with 10 paid by card, the cash part is 30.50 - 10 = 20.50. No NIP was given, so no order
        /// data is stored with the host.
        /// </summary>
        [Fact]
        public void FiscalReceiptWithDiscountAndCashAndCard()
        {
            using (var rig = new NovitusRig())
            {
                var result = Cheque(rig, "sale.json");

                Assert.True(rig.Received("<discount value=\"3.00\" name=\"Discount\" action=\"discount\""));
                Assert.True(rig.Received("<payment type=\"card\" action=\"add\" value=\"10\""));
                Assert.Equal(new[] { 21m, 9.5m, 0, 0, 0 }, rig.Device.Ptu);
                Assert.Equal(("1", 20.50m, 30.50m), (result.DocumentNumber, result.TotalCash, result.TotalSales));
                Assert.Empty(rig.Host.Operations.ExternalData);
            }
        }

        [Fact]
        public void NipGivenThroughTheButtonGoesOnTheReceiptOfEachOrder()
        {
            using (var rig = new NovitusRig())
            {
                // The text after the order id answers the keyboard dialog the button opens, so
                // this press stores that NIP for SaleOrder and leaves the button checked.
                rig.Run<object>($"button NIP {SaleOrder} 5260001246");
                Assert.True(rig.Host.Operations.Buttons.Single().IsChecked);
                Cheque(rig, "sale.json");

                // The NIP must reach the receipt's close tag, and the host must get it back as
                // order data whose text also holds the receipt label.
                Assert.True(rig.Received("<receipt action=\"close\" systemno=\"\" checkout=\"1\" cashier=\"Anna\" total=\"30.5\" nip=\"5260001246\""));
                Assert.Contains(rig.Host.Operations.ExternalData, d => d.Contains("\"NIP\":\"5260001246\"") && d.Contains("Receipt with NIP"));

                // A press on the pressed button unpresses it; the next press asks for the next order's NIP.
                const string next = "40000000-0000-0000-0000-000000000006";
                rig.Run<object>($"button NIP {next} 5272871100");
                Assert.False(rig.Host.Operations.Buttons.Single().IsChecked);
                rig.Run<object>($"button NIP {next} 5272871100");
                Assert.True(rig.Host.Operations.Buttons.Single().IsChecked);
                // The second order's receipt must carry the second NIP; its total of 40 equals the
                // 28 by card plus 12 by cheque checked in the next test.
                Cheque(rig, "mixed-payments.json");
                Assert.True(rig.Received("total=\"40\" nip=\"5272871100\""));
            }
        }

        /// <summary>
        /// Each non-cash payment must be sent with its own Novitus payment type, here card for one
        /// and cheque for the other, not merged into one payment.
        /// </summary>
        [Fact]
        public void EachNonCashPaymentGoesWithTheTypeOfItsRegisterId()
        {
            using (var rig = new NovitusRig())
            {
                Cheque(rig, "mixed-payments.json");
                Assert.True(rig.Received("<payment type=\"card\" action=\"add\" value=\"28\""));
                Assert.True(rig.Received("<payment type=\"cheque\" action=\"add\" value=\"12\""));
            }
        }

        /// <summary>
        /// An invoice task opens an invoice rather than a receipt, carrying its number, the buyer's
        /// NIP and the customer text; the device's invoice counter goes to 1, and the result's
        /// document number is the invoice number, not a receipt number.
        /// </summary>
        [Fact]
        public void InvoiceCarriesNumberNipAndCustomer()
        {
            using (var rig = new NovitusRig())
            {
                var result = Cheque(rig, "invoice.json");

                Assert.True(rig.Received("<invoice invoicetype=\"invoice\" action=\"begin\" number=\"FV/7/2026\" nip=\"5260001246\""));
                Assert.True(rig.Received("<customer>ul. Prosta 1, 00-001 Warszawa</customer>"));
                Assert.Equal((1, 36m), (rig.Device.LastInvoice, rig.Device.Ptu[0]));
                Assert.Equal("FV/7/2026", result.DocumentNumber);
            }
        }

        /// <summary>
        /// Containers are sent as container lines outside the receipt total: the sale must close
        /// with total 16.0 and add only 16 to the first Ptu total, while the device's cash ends at
        /// 17.
        /// </summary>
        [Fact]
        public void ContainerSaleStaysOffTheTotalAndContainerReturnPaysOut()
        {
            using (var rig = new NovitusRig())
            {
                Cheque(rig, "container-sale.json");
                Assert.True(rig.Received("<container action=\"sale\" price=\"1.0\" type=\"out\" quantity=\"2\""));
                Assert.True(rig.Received("total=\"16.0\""));
                Assert.Equal((16m, 17m), (rig.Device.Ptu[0], rig.Device.Cash));

                var cash = rig.Device.Cash;
                // The return of 3 containers at 0.5 each must lower the cash by 3 × 0.5 = 1.5 and
                // still count as the second receipt.
                var result = Cheque(rig, "container-return.json");
                Assert.True(rig.Received("<container action=\"sale\" price=\"0.5\" type=\"in\" quantity=\"3\""));
                Assert.True(rig.Received("<container action=\"close\""));
                Assert.Equal((cash - 1.5m, 2), (result.TotalCash.Value, rig.Device.LastReceipt));
            }
        }

        /// <summary>
        /// A replacement cheque begins no receipt, so the receipt counter stays 0, and only its 19
        /// of cash reaches the device.
        /// </summary>
        [Fact]
        public void FastReplacementOnlyPaysTheCashIn()
        {
            using (var rig = new NovitusRig())
            {
                var result = Cheque(rig, "replacement.json");
                Assert.Equal((0, 19m), (rig.Device.LastReceipt, rig.Device.Cash));
                Assert.Equal(19m, result.TotalCash);
                Assert.False(rig.Received("<receipt action=\"begin\""));
            }
        }

        /// <summary>
        /// A refund gets no fiscal document number and is printed as plain text naming the original
        /// receipt and the sum of 30.5. The device still holds the sale's 20.50 cash and one
        /// receipt, so the refund moves no cash there.
        /// </summary>
        [Fact]
        public void RefundPrintsTheOrderAsText()
        {
            using (var rig = new NovitusRig())
            {
                Cheque(rig, "sale.json");
                var result = Cheque(rig, "refund.json");

                Assert.Null(result.DocumentNumber);
                Assert.True(rig.Received("<line>ZWROT DO PARAGONU nr: 41</line>") && rig.Received("<line bold=\"yes\">DO ZAPLATY:   30.5</line>"));
                Assert.Equal((1, 20.50m), (rig.Device.LastReceipt, rig.Device.Cash));
            }
        }

        /// <summary>
        /// Paying in 100 into an empty device makes both the device's cash and the returned total
        /// 100.
        /// </summary>
        [Fact]
        public void CashIn()
        {
            using (var rig = new NovitusRig())
            {
                var result = rig.Run<CashRegisterResult>("pay-in 100");
                Assert.True(rig.Received("<cash action=\"payin\" value=\"100\" checkout=\"1\" cashier=\"Anna\""));
                Assert.Equal((100m, 100m), (rig.Device.Cash, result.TotalCash.Value));
            }
        }

        /// <summary>
        /// After 100 in and 30.5 out, the returned cash is 100 - 30.5 = 69.5.
        /// </summary>
        [Fact]
        public void CashOut()
        {
            using (var rig = new NovitusRig())
            {
                rig.Run<CashRegisterResult>("pay-in 100");
                var result = rig.Run<CashRegisterResult>("pay-out 30.5");
                Assert.True(rig.Received("<cash action=\"payout\" value=\"30.5\""));
                Assert.Equal(69.5m, result.TotalCash);
            }
        }

        /// <summary>
        /// The X report only reads the cash under the cashier's name; the reset counter staying 0
        /// shows that nothing is reset.
        /// </summary>
        [Fact]
        public void XReportReadsTheCash()
        {
            using (var rig = new NovitusRig())
            {
                rig.Run<CashRegisterResult>("x-report");
                Assert.True(rig.Received("<cash action=\"read\" cashier=\"Anna\""));
                Assert.Equal(0, rig.Device.ResetCount);
            }
        }

        /// <summary>
        /// The Z report is a daily report dated today in day-month-year form; it raises the reset
        /// counter to 1, zeroes every Ptu total, logs the cashier off, and so returns 0 sales.
        /// </summary>
        [Fact]
        public void ZReportClosesTheDayAndLogsTheCashierOff()
        {
            using (var rig = new NovitusRig())
            {
                rig.Run<CashRegisterResult>("open-session");
                Cheque(rig, "sale.json");
                var result = rig.Run<CashRegisterResult>("z-report");

                Assert.True(rig.Received($"<report type=\"daily\" date=\"{DateTime.Now:dd-MM-yyyy}\""));
                Assert.Equal((1, 0m, false), (rig.Device.ResetCount, rig.Device.Ptu.Sum(), rig.Device.CashierLogged));
                Assert.Equal(0m, result.TotalSales);
            }
        }

        /// <summary>
        /// Text printing keeps only the text of each line of text.xml, each prefixed by two spaces,
        /// inside one non-fiscal printout.
        /// </summary>
        [Fact]
        public void PrintTextDropsTagsAndCodes()
        {
            using (var rig = new NovitusRig())
            {
                rig.Run<CashRegisterResult>("print " + NovitusRig.Example("text.xml"));
                Assert.True(rig.Received("<nonfiscalprintout><line>  Witamy</line><line>  Zamowienie 42</line><line>  Dziekujemy</line></nonfiscalprintout>"));
            }
        }

        /// <summary>
        /// The drawer reads closed at first, the drawer command sends the drawer control, and
        /// afterwards the state reads open.
        /// </summary>
        [Fact]
        public void DrawerOpensAndReportsItsState()
        {
            using (var rig = new NovitusRig())
            {
                Assert.False(rig.Run<bool>("drawer-state"));
                rig.Run<string>("drawer");
                Assert.True(rig.Received("<control action=\"drawer\""));
                Assert.True(rig.Run<bool>("drawer-state"));
            }
        }

        /// <summary>
        /// Checks which state the status bar shows when several are set: with paper and printer
        /// errors it shows Printer Error, and once paper near end is also set, Paper Near End wins.
        /// </summary>
        [Fact]
        public void StatusReportsPaperAndPrinterErrorsAndPaperNearEnd()
        {
            using (var rig = new NovitusRig())
            {
                Assert.Equal("Printer Online", rig.Run<CashRegisterStatus>("status").StatusBarInfo);
                rig.Device.PaperError = true;
                rig.Device.PrinterError = true;
                Assert.Equal("Printer Error", rig.Run<CashRegisterStatus>("status").StatusBarInfo);
                rig.Device.PaperNearEnd = true;
                Assert.Equal("Paper Near End", rig.Run<CashRegisterStatus>("status").StatusBarInfo);
            }
        }

        /// <summary>
        /// The register data is read back from the device: cash 12.34, sales 5 from the third Ptu
        /// total, the last receipt number 7 as text, and the unique number as session id.
        /// </summary>
        [Fact]
        public void RegisterDataComesFromTheCheckout()
        {
            using (var rig = new NovitusRig())
            {
                // The closing tag of each reply comes split between two reads.
                rig.Device.SplitReplies = true;
                rig.Device.Cash = 12.34m;
                rig.Device.LastReceipt = 7;
                rig.Device.Ptu[2] = 5m;
                var result = rig.Run<CashRegisterResult>("data");
                Assert.Equal((12.34m, 5m, "7", rig.Device.UniqueNo), (result.TotalCash.Value, result.TotalSales.Value, result.DocumentNumber, result.SessionId));
            }
        }

        /// <summary>
        /// With a 200 ms command timeout, both reports must finish even though their follow-up enq
        /// and dle2 queries get no answer; the Z report still resets once and logs the cashier off.
        /// </summary>
        [Fact]
        public void ReportsGoOnWhenTheirStatusQueriesGoUnanswered()
        {
            using (var rig = new NovitusRig("NovitusCommandTimeout=200"))
            {
                rig.Run<CashRegisterResult>("open-session");
                // The device answers neither status query made after each report.
                rig.Device.AnswerNot("enq", "dle2");
                rig.Run<CashRegisterResult>("x-report");
                rig.Device.AnswerNot("enq", "dle2");
                rig.Run<CashRegisterResult>("z-report");
                Assert.Equal((1, false), (rig.Device.ResetCount, rig.Device.CashierLogged));
            }
        }

        /// <summary>
        /// Once the register is stopped, a drawer job must throw InvalidOperationException instead
        /// of returning its usual result.
        /// </summary>
        [Fact]
        public void JobOnAClosedPortFailsInsteadOfFakingSuccess()
        {
            using (var rig = new NovitusRig())
            {
                rig.Host.Register.Stop();
                Assert.Throws<InvalidOperationException>(() => rig.Run<string>("drawer"));
            }
        }

        /// <summary>
        /// A register created with the running one's settings but never started must still return
        /// from Stop, and then report FailDetected.
        /// </summary>
        [Fact]
        public void StopOfARegisterNeverStartedEnds()
        {
            using (var rig = new NovitusRig())
            {
                var register = rig.Host.Factory.Create(Guid.NewGuid(), (CashRegisterSettings)rig.Host.Register.GetDeviceInfo().Settings);
                register.Stop();
                Assert.Equal(State.FailDetected, register.GetDeviceInfo().State);
            }
        }

        /// <summary>
        /// The one command query-info lists is passed to direct-io while the device holds an open
        /// receipt; the command must leave the device outside any transaction, and its result
        /// message is the cheque-cancel resource key as text.
        /// </summary>
        [Fact]
        public void DirectIoCancelsTheOpenReceipt()
        {
            using (var rig = new NovitusRig())
            {
                var command = rig.Run<QueryInfoResult>("query-info").Commands.Single().Code;
                rig.Device.Answer("<packet><receipt action=\"begin\"/></packet>");
                var result = rig.Run<DirectIoResult>("direct-io " + command);

                Assert.False(rig.Device.InTransaction);
                Assert.Equal("PluginResources.ChequeCancel", result.ResultData["Message"]);
            }
        }

        /// <summary>
        /// The driver reports that it prints text, fits 44 characters on a line in font 0, and does
        /// not support cancellation.
        /// </summary>
        [Fact]
        public void DriverParameters()
        {
            using (var rig = new NovitusRig())
            {
                var parameters = rig.Run<CashRegisterDriverParameters>("driver-params");
                Assert.Equal((true, 44, false), (parameters.CanPrintText, parameters.Font0Width, parameters.IsCancellationSupported));
            }
        }

        /// <summary>
        /// The device fails the receipt close with its total-mismatch error, so the cheque must
        /// throw PaymentActionFailedException whose message holds code 1003 with its text from
        /// NovitusErr, and no receipt is counted.
        /// </summary>
        [Fact]
        public void DeviceErrorGivesThatCodesMessage()
        {
            using (var rig = new NovitusRig())
            {
                rig.Device.FailNext(NovitusDevice.ErrTotalMismatch, "receipt", "close");
                var e = Assert.Throws<PaymentActionFailedException>(() => Cheque(rig, "sale.json"));

                Assert.Contains("Close Cheque Error: 1003 : " + NovitusErr.OperationErrors[1003], e.Message);
                Assert.Equal(0, rig.Device.LastReceipt);
            }
        }

        /// <summary>
        /// A NIP with a dash is refused with a message that it takes digits only; the button stays
        /// unchecked, the next receipt closes with an empty NIP, and no order data is stored.
        /// </summary>
        [Fact]
        public void InvalidNipShowsTheErrorAndStoresNothing()
        {
            using (var rig = new NovitusRig())
            {
                rig.Run<object>($"button NIP {SaleOrder} 52600-1246");
                Assert.Contains(rig.Host.View.Shown, s => s.Contains("digits only"));
                Assert.False(rig.Host.Operations.Buttons.Single().IsChecked);

                Cheque(rig, "sale.json");
                Assert.True(rig.Received("nip=\"\""));
                Assert.Empty(rig.Host.Operations.ExternalData);
            }
        }

        /// <summary>
        /// The device starts with a receipt left open holding one item at 5. The next cheque must
        /// cancel it first, so the Ptu totals hold only the new sale's 30.5, and the new receipt is
        /// number 1.
        /// </summary>
        [Fact]
        public void ReceiptLeftOpenIsCancelledBeforeTheNextOne()
        {
            using (var rig = new NovitusRig())
            {
                rig.Device.Answer("<packet><receipt action=\"begin\"/><item name=\"Stare\" quantity=\"1\" ptu=\"A\" price=\"5\"/></packet>");
                var result = Cheque(rig, "sale.json");

                Assert.True(rig.Received("receipt of 5.00 cancelled"));
                Assert.Equal(("1", 30.5m), (result.DocumentNumber, rig.Device.Ptu.Sum()));
            }
        }
    }
}
