// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using Brarovo.Front.Api.Data.Device.Settings;

namespace Brarovo.Front.Api.Data.Device
{
    public enum State
    {
        Idle,
        Starting,
        Ready,
        WorkingNormal,
        Disabled,
        FailDetected
    }

    public class DeviceInfo
    {
        public State State { get; set; }
        public string Comment { get; set; }
        public DeviceSettings Settings { get; set; }
    }

    public enum CashRegisterCloseEncashmentSetup
    {
        None
    }

    public interface ICashRegisterInfo
    {
        string FriendlyName { get; }
        CashRegisterCloseEncashmentSetup CloseEncashmentSetup { get; }
    }

    public interface IPrintingDeviceInfo
    {
        string FriendlyName { get; }
    }
}
