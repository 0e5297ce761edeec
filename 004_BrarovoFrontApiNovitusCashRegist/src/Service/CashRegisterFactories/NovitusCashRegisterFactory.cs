using System;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.CashRegisterFactories
{
    /// <summary>
    /// The factory the host creates Novitus registers with. The settings object is shared: each
    /// Create gives it the device's settings and id before building the register.
    /// </summary>
    internal sealed class NovitusCashRegisterFactory : ICashRegisterFactory
    {
        private readonly IPluginCashRegisterSettings _settings;
        private readonly IServiceProvider _serviceProvider;

        public NovitusCashRegisterFactory(IPluginCashRegisterSettings settings, IServiceProvider serviceProvider)
        {
            _settings = settings;
            _serviceProvider = serviceProvider;
        }

        public string CodeName => Project.GlobalConst.NamePlugin;

        public string FactoryCode => DefaultDeviceSettings.FactoryCode;

        public string Description => DefaultDeviceSettings.Description;

        public DeviceSettings DefaultDeviceSettings => _settings.GetDefaultDeviceSettings();

        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            _settings.Update(settings);
            _settings.UpdateDeviceId(deviceId);
            return NovitusCashRegister.Create(deviceId, _serviceProvider);
        }
    }
}
