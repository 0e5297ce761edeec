/*
 * Tests single rules of the Novitus plug-in on their own: NIP checks and storage per order,
 * invoice customer checks, choice of VAT id, payment type lookup, and the XML packets the worker
 * writes to a socket. Tests that read plug-in settings first initialize the static PluginContext
 * with a HostOperations instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.NovitusCashRegisterPlugin;
using ConnectorTypeEnum = Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums.ConnectorTypeEnum;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Models;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.CashRegisterFactories;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.Project.Infrastructure;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.StrategySale;
using FrontHost;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace Brarovo.Plugins.Tests.Novitus
{
    public class RuleTests
    {
        /// <summary>
        /// PluginContext is initialized before the wrapper and the settings are built, so every
        /// test that calls this reads its settings from a freshly set host context.
        /// </summary>
        private static PluginCashRegisterSettings Settings()
        {
            PluginContext.Initialize(new HostOperations());
            return new PluginCashRegisterSettings(new PluginContextWrapper());
        }

        [Theory]
        [InlineData("123456789", false, "at least 10")]
        [InlineData("12345678AB", false, "digits only")]
        [InlineData("526-000-12-46", false, "digits only")]
        [InlineData("5260001246", true, "")]
        public void NipMustHaveTenDigits(string nip, bool valid, string error)
        {
            // A nine-digit value fails the length check first. A value with letters or dashes
            // fails the digit check even when it has ten or more characters.
            var manager = new NipManager(new MemoryCache(new MemoryCacheOptions()));
            Assert.Equal(valid, manager.IsNipValid(nip, out var message));
            Assert.Contains(error, message);

            var order = Guid.NewGuid();
            if (valid)
            {
                manager.SetNip(order, nip);
            }
            else
            {
                // An invalid NIP is refused with ArgumentException and nothing is stored, so
                // GetNip for that order then gives the empty string.
                Assert.Throws<ArgumentException>(() => manager.SetNip(order, nip));
            }
            Assert.Equal(valid ? nip : "", manager.GetNip(order));
        }

        [Theory]
        [InlineData("Firma", "5260001246", "Warszawa", true)]
        [InlineData("Firma", "5260001246", "", false)]
        [InlineData("Firma", null, "Warszawa", false)]
        [InlineData("", "5260001246", "Warszawa", false)]
        public void InvoiceCustomerNeedsNameNipAndAddress(string name, string nip, string address, bool valid)
        {
            // All three fields are required: a null NIP, an empty address or an empty name each
            // makes the customer invalid.
            Assert.Equal(valid, CustomerValidator.CheckCustomer(name, nip, address));
        }

        [Theory]
        [InlineData(null, 23, true, "A")]
        [InlineData("", 8, true, "B")]
        [InlineData(" ", 13, true, "E")]
        [InlineData("C", 23, true, "C")]
        [InlineData(null, 7, true, null)]
        [InlineData(null, 0, false, null)]
        public void VatIdIsTheGivenOneOrTheTaxItemOfThePercent(string vatId, int percent, bool taxable, string expected)
        {
            // A non-blank id that is passed in is used as it stands, so "C" wins even at 23
            // percent. A null, empty or blank id falls back to the tax item for the percent, e.g.
            // 23 gives A and 8 gives B. A percent with no item throws
            // PaymentActionFailedException, and so does 0 percent marked not taxable.
            var settings = Settings();
            if (expected == null)
            {
                Assert.Throws<PaymentActionFailedException>(() => PluginVatHelps.GetStringVatId(settings, vatId, percent, taxable));
            }
            else
            {
                Assert.Equal(expected, PluginVatHelps.GetStringVatId(settings, vatId, percent, taxable));
            }
        }

        [Theory]
        [InlineData("1", PaymentType.Card)]
        [InlineData("2", PaymentType.Cheque)]
        [InlineData("8", PaymentType.Cash)]
        [InlineData("9", PaymentType.Mobile)]
        [InlineData("99", null)]
        public void CardPaymentTypeComesFromTheRegisterPaymentTypeOfItsId(string registerId, PaymentType? expected)
        {
            // Only PaymentRegisterId decides the type, looked up in the default device settings:
            // here 1 is card, 2 cheque, 8 cash and 9 mobile, and an id with no entry, such as 99,
            // throws.
            var payments = new List<ChequePayment> { new ChequePayment { Name = "Karta", Sum = 5, PaymentRegisterId = registerId } };
            var defaults = Settings().GetDefaultDeviceSettings();
            if (expected == null)
            {
                Assert.Throws<PaymentActionFailedException>(() => PluginPaymentHelp.GetPaymentType(payments, defaults));
            }
            else
            {
                Assert.Equal(expected, PluginPaymentHelp.GetPaymentType(payments, defaults));
            }
        }

        [Fact]
        public void ReceiptCommandsGoOutAsTheWorkerBuildsThem()
        {
            PluginContext.Initialize(new HostOperations());
            // Port 0 lets the OS pick a free port, which the worker then reads from the listener's
            // endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var worker = new NovitusWorker(ConnectorTypeEnum.Ethernet, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // AcceptTcpClient below picks up the connection that Start made.
            Assert.True(worker.Start());
            string sent;
            using (var client = listener.AcceptTcpClient())
            {
                var sale = new SaleData("Kawa", 2, "szt", "A", 5.00m, 10.00m, "", 0, "", "", "sale", 1.50m, null);
                // The discount strategy writes the item with its 1.50 discount nested inside it,
                // so the receipt comes to 10.00 − 1.50 = 8.50, the sum paid and closed below.
                new DiscountSaleProcessingStrategy().ProcessSale(worker, sale);
                worker.AddPayment(PaymentType.Card, PaymentAction.AddPayment, 8.50m, "payment", "Karta");
                worker.CloseReceipt("close", "", 1, "Anna", 8.50m, null, "5260001246", "", new NonFiscalLine());
                // Stop must come before ReadToEnd, which returns only once the worker side closes
                // the connection.
                worker.Stop();
                sent = new StreamReader(client.GetStream()).ReadToEnd();
            }
            listener.Stop();

            // Each command goes out as its own packet element with no separator between packets,
            // and amounts keep two decimals.
            Assert.Equal(
                "<packet>\n<item name=\"Kawa\" quantity=\"2\" quantityunit=\"szt\" ptu=\"A\" price=\"5.00\" total=\"10.00\" recipe=\"\" " +
                "charge=\"0\" plu=\"\" description=\"\" action=\"sale\">\n<discount value=\"1.50\" name=\"Discount\" action=\"discount\" descid=\"1\" />\n</item>\n</packet>" +
                "<packet>\n<payment type=\"card\" action=\"add\" value=\"8.50\" mode=\"payment\" name=\"Karta\" />\n</packet>" +
                "<packet>\n<receipt action=\"close\" systemno=\"\" checkout=\"1\" cashier=\"Anna\" total=\"8.50\" nip=\"5260001246\" transaction_id=\"\">\n<Line />\n</receipt>\n</packet>",
                sent);
        }
    }
}
