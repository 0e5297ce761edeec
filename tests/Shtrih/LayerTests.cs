/*
 * Tests the Shtrih plug-in's lower layers without the host: model detection and driver choice over
 * LAN, frame building, the link exchange with LRC checking, error text lookup, measure codes,
 * taxation bits and discount math. The private Link, Wire and ErrorTexts classes give the link
 * code a scripted byte stream and a device that answers error-text requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.StCashRegisterPlugin;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.PosCenter;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.R2Electro;
using FiscalDevices;
using Xunit;

namespace Brarovo.Plugins.Tests.Shtrih
{
    public class LayerTests
    {
        [Theory]
        [InlineData(ShtrihDevice.R2Model, null, typeof(R2MiddleWare))]
        [InlineData(ShtrihDevice.PosCenterModel, null, typeof(PosCenterMiddleWare))]
        [InlineData(0, "РР-04Ф", typeof(R2MiddleWare))]
        [InlineData(0, "ФР-02", typeof(PosCenterMiddleWare))]
        public void StrategyIdentifiesTheModelOverLanAndPicksItsDriver(byte model, string name, Type driver)
        {
            // With model 0 and a name, the name decides: РР-04Ф leads to the R2 driver and ФР-02
            // to the PosCenter one.
            using (var device = new ShtrihDevice(0, model, name))
            {
                device.Start();
                using (var strategy = new ShtrihStrategy(EnumConnectionType.Lan, "127.0.0.1", device.Port.ToString(), 30, false))
                {
                    Assert.IsType(driver, strategy.SetPrinterType());
                    Assert.Equal(model, strategy.DeviceModel);
                    Assert.True(strategy.Capabilities.SupportsVat22);
                }

                // Detection begins with the device type request, which is the first line the
                // device logs.
                Assert.StartsWith("SHTRIH FC device type", device.Lines.First());
            }
        }

        [Fact]
        public void FrameCarriesLengthPasswordDataAndLrc()
        {
            // The sum 100 becomes five bytes of 10000, low byte first, so it is counted in
            // hundredths. It follows the four-byte password 30, and the last byte is the LRC.
            var cashIn = ShtrihHelper.CreateCommand(EnumGlobalCommand.CashIncome, 30, ShtrihHelper.ConvertDecimalToFiveBytes(100m), false);
            Assert.Equal(new byte[] { 0x02, 0x0A, 0x50, 30, 0, 0, 0, 0x10, 0x27, 0, 0, 0, 0x73 }, cashIn);

            var fnStatus = ShtrihHelper.CreateCommand(EnumGlobalCommand.GetFnStatus, 30, null, false);
            Assert.Equal(new byte[] { 0x02, 0x06, 0xFF, 0x01, 30, 0, 0, 0, 0xE6 }, fnStatus);
            // Without a password the frame holds only length, command and LRC, where 0x01 XOR 0xFC
            // = 0xFD.
            Assert.Equal(new byte[] { 0x02, 0x01, 0xFC, 0xFD }, ShtrihHelper.CreateCommand(EnumGlobalCommand.GetDeviceType, null, null, false));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReplyWithBadLrcIsRefusedUnlessTheCheckIsOff(bool lrcCheck)
        {
            var link = new Link();
            // With the check on, the bad LRC raises an Exception whose message contains Ошибка
            // LRC. With the check off, the reply data 10 00 is returned as it is.
            link.SetLrcCheck(lrcCheck);
            // NAK to ENQ, ACK to the frame, then the reply 10 00 with LRC 0x13 instead of 0x12.
            var wire = new Wire(0x15, 0x06, 0x02, 0x02, 0x10, 0x00, 0x13);
            if (lrcCheck)
                Assert.Contains("Ошибка LRC", Assert.Throws<Exception>(() => link.Run(wire)).Message);
            else
                Assert.Equal(new byte[] { 0x10, 0x00 }, link.Run(wire));
            // Either way, the exchange starts with 0x05.
            Assert.Equal(0x05, wire.Sent.First());
        }

        [Fact]
        public void DeviceErrorCodeBecomesTheDeviceTextOrTheTableText()
        {
            var device = new ErrorTexts();
            try
            {
                // ErrorDescriptionSupported is static and shared, so the finally block sets it
                // back to true for other tests.
                ShtrihHelper.ErrorDescriptionSupported = true;
                // The reply is command 0x51 with error 0x46. With descriptions on, the helper asks
                // the device for the text with a 6Bh frame whose LRC is 0x02 XOR 0x6B XOR 0x46 =
                // 0x2F, and the message puts the command name first.
                var error = Assert.Throws<InvalidOperationException>(() =>
                    ShtrihHelper.ProcessResponse(device, new byte[] { 0x51, 0x46 }, EnumGlobalCommand.CashOutcome, false));
                Assert.Equal("CashOutcome : Не хватает наличности", error.Message);
                Assert.Equal(new byte[] { 0x02, 0x02, 0x6B, 0x46, 0x2F }, device.Asked.Single());

                ShtrihHelper.ErrorDescriptionSupported = false;
                // With descriptions off, the error that follows the two-byte command FF 46 gets
                // its text without asking the device: no new request is recorded, and the message
                // is the text alone.
                error = Assert.Throws<InvalidOperationException>(() =>
                    ShtrihHelper.ProcessResponse(device, new byte[] { 0xFF, 0x46, 0x4A }, EnumGlobalCommand.OperationV2, false));
                Assert.Equal("Открыт чек – операция невозможна", error.Message);
                Assert.Single(device.Asked);
            }
            finally
            {
                ShtrihHelper.ErrorDescriptionSupported = true;
            }
        }

        [Fact]
        public void MeasureCodesComeFromTheJsonFileBesideTheDefaults()
        {
            Assert.Equal(10, Measure.GetCodeByMeasureUnitName("г"));
            // Spaces around the name are ignored, as " М " shows.
            Assert.Equal(22, Measure.GetCodeByMeasureUnitName(" М "));
            Assert.Equal(11, Measure.GetCodeByMeasureUnitName("КГ"));
            Assert.Equal(255, Measure.GetCodeByMeasureUnitName("ящик"));
        }

        [Fact]
        public void TaxTypeAdapterReadsTheLowSixBits()
        {
            // 0x45 is cut to its low six bits, 0x05, which leaves BasicTaxation and
            // SimplifiedProfit active and drops the 0x40 bit.
            var systems = TaxTypeAdapter.Adapt(0x40 | 0x05).Where(t => t.Active).Select(t => t.TaxationSystem).ToArray();
            Assert.Equal(new[] { TaxationSystem.BasicTaxation, TaxationSystem.SimplifiedProfit }, systems);
            // Adapt(0) still lists every system, inactive, each with its TaxType; patent taxation
            // has 32.
            Assert.Equal(32, TaxTypeAdapter.Adapt(0).Single(t => t.TaxationSystem == TaxationSystem.PatentTaxationSystem).TaxType);
        }

        [Fact]
        public void OrderCalculatorGivesDiscountOrIncreaseInKopecks()
        {
            // The base is 123.45 × 1.5 = 185.175, cut to 185.17. Paying 170 gives a 15.17
            // discount, and 15.17 / 185.17 ≈ 8.19 percent.
            var discount = OrderCalculator.Calculate(123.45m, 1.5m, 170m);
            Assert.Equal((185.17m, 15.17m, 8.19m, 0m), (discount.BaseSum, discount.DiscountSum, discount.DiscountPercent, discount.IncreaseSum));

            // Paying more than the base turns it into an increase: 10 × 2 = 20, paid 21, so the
            // increase is 1, which is 5 percent.
            var increase = OrderCalculator.Calculate(10m, 2m, 21m);
            Assert.Equal((20m, 1m, 5m, 0m), (increase.BaseSum, increase.IncreaseSum, increase.IncreasePercent, increase.DiscountSum));
        }

        private sealed class Link : LLevelAbstraction
        {
            /// <summary>
            /// Sends one fixed command frame over the given stream and returns the reply data.
            /// </summary>
            public byte[] Run(Stream stream) => CommandExecution(stream, false, new byte[] { 0x02, 0x05, 0x10, 30, 0, 0, 0, 0x0B });
        }

        // The device side of one exchange: the bytes it answers, and those it got.
        private sealed class Wire : MemoryStream
        {
            private readonly Queue<byte> _answer;
            public readonly List<byte> Sent = new List<byte>();
            public Wire(params byte[] answer) => _answer = new Queue<byte>(answer);
            /// <summary>
            /// Reading past the scripted bytes returns -1, the end of the stream.
            /// </summary>
            public override int ReadByte() => _answer.Count > 0 ? _answer.Dequeue() : -1;
            public override void WriteByte(byte value) => Sent.Add(value);
            public override void Write(byte[] buffer, int offset, int count) => Sent.AddRange(buffer.Skip(offset).Take(count));
        }

        // Answers every 6Bh request with the text of the error code.
        private sealed class ErrorTexts : ILLevel
        {
            public readonly List<byte[]> Asked = new List<byte[]>();
            public bool Trace { get; set; }
            public byte[] Execute(byte[] data)
            {
                Asked.Add(data);
                return new byte[] { 0x6B, 0 }.Concat(Extensions.DeviceEncoding.GetBytes("Не хватает наличности")).ToArray();
            }
            public void SetCommunication(string[] args) { }
            public void SetTrace(bool trace) { }
            public void SetLrcCheck(bool enabled) { }
            public void Dispose() { }
        }
    }
}
