// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Devices
{
    public interface ICashRegisterFactory
    {
        string CodeName { get; }
        string FactoryCode { get; }
        string Description { get; }
        DeviceSettings DefaultDeviceSettings { get; }
        ICashRegister Create(Guid deviceId, CashRegisterSettings settings);
    }

    public interface IDevice
    {
        Guid DeviceId { get; }
        string DeviceName { get; }
        DeviceInfo GetDeviceInfo();
        void Setup(DeviceSettings newSettings);
        void Start();
        void Stop();
        void RemoveDevice();
    }

    public interface ICashRegister : IDevice
    {
        CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext, IOperationService operationService);
        CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager);
        CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult GetCashRegisterData();
        CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task);
        CashRegisterDriverParameters GetCashRegisterDriverParameters();
        void OpenDrawer(IUser cashier, IViewManager viewManager);
        bool IsDrawerOpened();
        QueryInfoResult GetQueryInfo();
        DirectIoResult DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager);
        void CustomerDisplayIdle(TimeSpan timeToIdle);
        void CustomerDisplayText(CustomerDisplayTextTask task);
    }

    public interface IFfdCashRegister : ICashRegister
    {
        CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task, IUser cashier);
        FiscalTagsResult GetDocumentFiscalTags(GetFiscalTagsTask task, IUser cashier);
        void DoFfd10Correction(Ffd10CorrectionTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoFfd11Correction(Ffd11CorrectionTask task, IUser cashier, IViewManager viewManager);
    }
}
