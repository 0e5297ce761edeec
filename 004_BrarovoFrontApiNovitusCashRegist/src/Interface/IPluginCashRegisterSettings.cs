/*
 * Contract exposing a cash register device's settings as typed setting objects. These include the
 * connection interface, COM port and baud rate, host address and port, command timeout, invoice
 * options, and debug and display flags. It also supplies default settings and accepts new
 * DeviceSettings or a new device id. Its SendNipDocumentToKsefChanged event carries a bool.
 */
using System;
using JetBrains.Annotations;
using Brarovo.Front.Api.Data.Device.Settings;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface
{
    [UsedImplicitly]
    internal interface IPluginCashRegisterSettings
    {
        DeviceSettings DeviceSettings { get; }

        Guid DeviceId { get; }

        event EventHandler<bool> SendNipDocumentToKsefChanged;

        DeviceCustomEnumSetting ConnectionInterface { get; }

        DeviceBooleanSetting InvoiceModeEnabled { get; }

        DeviceBooleanSetting SendNipDocumentToKsef { get; }

        DeviceBooleanSetting PrintCashierName { get; }

        DeviceStringSetting NovitusCOMPort { get; }

        DeviceNumberSetting NovitusCOMBaudRate { get; }

        DeviceStringSetting HostAddress { get; }

        DeviceNumberSetting HostPort { get; }

        DeviceBooleanSetting ShowContainerMessage { get; }
        
        DeviceNumberSetting NovitusCommandTimeout { get; }

        DeviceBooleanSetting DebugModeSetting { get; }

        DeviceNumberSetting InvoicePaymentDueDate { get; }

        DeviceCustomEnumSetting PaymentTypeWithDueDateSetting { get; }
        
        DeviceNumberSetting InvoiceCopiesCounts { get; }

        CashRegisterSettings GetDefaultDeviceSettings();

        void Update(DeviceSettings settings);

        void UpdateDeviceId(Guid newDeviceId);
    }
}
