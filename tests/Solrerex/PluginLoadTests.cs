/*
 * Loads the Solrerex plug-in assembly without starting it and checks the factory it registers and
 * the default settings that factory offers. Assert.Same shows the settings hand out the
 * PluginHelpers.Taxes object itself, so a change to one is seen through the other; that table
 * holds 10 entries.
 */
using System.Linq;
using Brarovo.Front.Api.BrariTec;
using Brarovo.Front.Api.Data.Device.Settings;
using FrontHost;
using Xunit;

namespace Brarovo.Plugins.Tests.Solrerex
{
    public class PluginLoadTests
    {
        [Fact]
        public void EntryClassRegistersFactoryWithDefaultSettings()
        {
            using (var host = PluginHost.Load(typeof(SolrerexPlugin).Assembly))
            {
                var settings = (CashRegisterSettings)host.Factory.DefaultDeviceSettings;

                Assert.Equal("ККТ SOLREREX", host.Factory.Description);
                Assert.Equal(host.Factory.FactoryCode, settings.FactoryCode);
                Assert.Contains(settings.Settings, s => s.Name == "ConnectionType");
                Assert.Contains(settings.Settings, s => s.Name == "LanPort");
                Assert.Equal("Карты", settings.FiscalRegisterPaymentTypes.Single(p => p.Id == "1").Name);
                Assert.Same(PluginHelpers.Taxes, settings.FiscalRegisterTaxItems);
                Assert.Equal(10, settings.FiscalRegisterTaxItems.Count);
            }
        }
    }
}
