/*
 * Drives a Novitus fiscal printer as a front-office cash register. Most device operations first
 * read the printer's DLE2 status and refuse to go on while it waits for the operator. They then
 * send commands through the shared NovitusWorker and read checkout data back to build a
 * CashRegisterResult. DoCheque routes a cheque task to one of five paths: container return,
 * non-fiscal refund printout, cash-only replacement, fiscal invoice or fiscal receipt. The fiscal
 * paths open a document, add sales and payments, then close it with the total reduced by container
 * deposits. A verifier stores the printer's total income in the operation's custom data before the
 * first attempt, so a retried cheque whose totals already moved by the expected amount is not
 * printed again. Start opens the worker's port and sets the lifecycle state, Stop disposes the
 * worker, and Setup runs both when new settings require a restart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML;
using static Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML.NonfiscalData;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.Project;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin
{
    #region CashRegister

    /// <summary>
    /// Implements ICashRegister over a single NovitusWorker. Instances are built only through
    /// Create, because the constructor is private.
    /// </summary>
    internal sealed class NovitusCashRegister : ICashRegister
    {
        #region Static fields

        /// <summary>
        ///     Тип внесения/выплаты
        /// </summary>
        private const string IN_OUT_CASH = "1";

        /// <summary>
        ///     Минимальный шаг уменьшения количества для контейнера
        /// </summary>
        private const int DefaultAmount = 1;

        /// <summary>
        ///     Количество попыток получить чек после открытия смены
        /// </summary>
        private const int COUNT_TRY_GET_CHECK_OUT = 3;

        #endregion

        #region Fields

        /// <summary>
        /// Supplies the NovitusWorker in the constructor and in Start, and reports to Setup whether
        /// new settings need a restart; DirectIo checks it for null before sending its command.
        /// </summary>
        private readonly INovitusConnectionManager _novitusConnectionManager;
        /// <summary>
        /// Plugin settings read throughout: the NIP and invoice switches, copy count, cashier
        /// printing, container confirmation, command timeout and default device settings. Setup
        /// writes new values into it.
        /// </summary>
        private readonly IPluginCashRegisterSettings _pluginCashRegister;
        private readonly IPluginContextWrapper _pluginContextWrapper;
        /// <summary>
        /// Holds NIP values per order id. The fiscal, invoice and container paths clear the order's
        /// entry after a document is closed, and EnsureSingleNipSource and GetNipFromButton read
        /// it.
        /// </summary>
        private readonly INipManager _nipManager;

        /// <summary>
        /// Every device command goes through this worker. It is not readonly because Start replaces
        /// it and Stop sets it to null after a failed shutdown; calls on it then throw
        /// NullReferenceException until Start runs again.
        /// </summary>
        private NovitusWorker novitus;

        /// <summary>
        /// Log taken from the context wrapper; only RemoveDevice writes to it, and the rest of the
        /// class uses the static Log property.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Lifecycle state reported by GetDeviceInfo and checked by CheckStarted. It starts as
        /// Disabled; Start moves it through Starting to WorkingNormal or FailDetected, and a clean
        /// Stop sets it back to Disabled.
        /// </summary>
        private Front.Api.Data.Device.State state = Front.Api.Data.Device.State.Disabled;

        /// <summary>
        /// Regexes tried by IsSkip; a line that matches any of them is left out of printed text.
        /// The first two match only at the start of a line, while the doc patterns match anywhere,
        /// which drops the wrapper element's opening and closing lines.
        /// </summary>
        private readonly List<string> _skipPatterns = new List<string>(5)
        {
            "^<bell",
            "^<logo",
            "<doc>",
            "</doc",
            "<doc />"
        };

        /// <summary>
        /// Minimum line width in characters for the refund printout, and the name-length limit
        /// handed to the sale helper in ProceedSales.
        /// </summary>
        private const int MaxUnitName = 40;

        #endregion

        #region DirectChequeCancelation

        /// <summary>
        /// Best-effort cancel for the DirectIo command. Any exception from the cancel sequence,
        /// including a printer that waits for user action, is swallowed, and the same fixed message
        /// entry is returned whatever the outcome.
        /// </summary>
        public DirectIoResult DirectChequeCancelation()
        {
            try
            {
                ChequeCancelationCommand(true);
            }
            catch
            {
                // Ignored
            }

            return new DirectIoResult()
            {
                ResultData = new Dictionary<string, string>() { { "Message", "PluginResources.ChequeCancel" } }
            };
        }

        /// <summary>
        /// Cancels the open receipt and then checks it against the checkout data. Returns true when
        /// the printer reports no receipt open; otherwise it logs the last error code and returns
        /// false. The compiler fills methodName with the caller's name, and that name is used for
        /// the log.
        /// </summary>
        private bool ChequeCancelationCommand(bool woError = true, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            // Commands are refused while the printer waits for an operator. A null status reply is
            // tolerated, and the cancel goes ahead.
            var getDeviceResult = novitus.GetDeviceDLE2();

            if (getDeviceResult != null)
            {
                if (getDeviceResult.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }

            novitus.CancelReceipt();
            var res = novitus.GetCheckout();

            if (res.XmlCheckoutData._receiptopen == "no")
            {
                PluginLog.DebugInfo(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: Cancel Cheque from method: " + methodName + ".");
                return true;
            }

            // int.Parse throws FormatException when the printer's last-error text is not numeric,
            // so such a reply escapes as an exception instead of a false return.
            bool result = NovitusErr.OperationErrors.TryGetValue(int.Parse(res.XmlCheckoutData._lasterror), out string value);
            PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} :: Error: {res.XmlCheckoutData._lasterror} : {result} : from method: {methodName}.");

            return false;
        }

        #endregion

        #region DoOpenSession

        /// <summary>
        /// Prepares the printer for a shift. It requires a readable status and logs the front's
        /// cashier into the printer when the names differ. It then reads checkout data to log the
        /// session number and the five PTU totals before returning current register data.
        /// </summary>
        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager)
        {
            Log.InfoFormat("DoOpenSession :: check for Cashier");

            // Unlike most operations here, a null status reply is not tolerated: DeviceNotReady is
            // thrown.
            var getDeviceResult = novitus.GetDeviceDLE2();
            if (getDeviceResult != null)
            {
                if (getDeviceResult.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }
            else
            {
                throw new DeviceException(PluginResources.DeviceNotReady ?? "");
            }

            // Устанавливаем кассира
            var resCashier = novitus.CashierState();
            Log.InfoFormat("DoOpenSession :: Before Login :: braratro Cashier: " + cashier.Name + ", Novitus Cashier " + resCashier.Cashier.Name);
            // Names are compared with !=, which is case-sensitive; e.g. front name 'ADMIN' against
            // printer name 'admin' triggers a login. The login always uses cash number 1.
            if (cashier.Name != resCashier.Cashier.Name)
            {
                novitus.CashierLogin("login", 1, cashier.Name);
            }

            // Re-read only for the log line; nothing checks that the login took effect.
            resCashier = novitus.CashierState();
            Log.InfoFormat("DoOpenSession :: After Login :: braratro Cashier: " + cashier.Name + ", Novitus Cashier " + resCashier.Cashier.Name);

            var res = novitus.GetCheckout();
            if (res != null)
            {
                Log.InfoFormat("Connecter Device Uniqueno: " + res.XmlCheckoutData._uniqueno);
                // Single throws InvalidOperationException if a rate letter is missing or repeated.
                // The printer must therefore report exactly one entry for each of A to E, even
                // though the values are only logged.
                decimal PTU_A = res.XmlCheckoutData._ptuData.Single(x => x._ptuName == "A")._ptuValue;
                decimal PTU_B = res.XmlCheckoutData._ptuData.Single(x => x._ptuName == "B")._ptuValue;
                decimal PTU_C = res.XmlCheckoutData._ptuData.Single(x => x._ptuName == "C")._ptuValue;
                decimal PTU_D = res.XmlCheckoutData._ptuData.Single(x => x._ptuName == "D")._ptuValue;
                decimal PTU_E = res.XmlCheckoutData._ptuData.Single(x => x._ptuName == "E")._ptuValue;
                Log.InfoFormat(string.Format("Connecter Device PTU_A: {0}", PTU_A));
                Log.InfoFormat(string.Format("Connecter Device PTU_B: {0}", PTU_B));
                Log.InfoFormat(string.Format("Connecter Device PTU_C: {0}", PTU_C));
                Log.InfoFormat(string.Format("Connecter Device PTU_D: {0}", PTU_D));
                Log.InfoFormat(string.Format("Connecter Device PTU_E: {0}", PTU_E));

                PluginLog.DebugInfo(PluginContext.Log, "DoOpenSession :: finished.");
                return GetCashRegisterData();
            }

            // Reached only when the checkout data could not be read.
            PluginLog.DebugError(PluginContext.Log, "DoOpenSession (OpenShift):: ERROR !!! .");
            throw new DeviceException("DoOpenSession (OpenShift):: ERROR !!! .");
        }


        #endregion

        #region DoPayIn

        /// <summary>
        /// Pay-in sequence: status guard, then PayIn through DoPayInOut, then fresh register data
        /// read from the printer.
        /// </summary>
        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager)
        {
            PluginLog.StartMethod(PluginContext.Log, "DoPayIn :: started.");

            var getDeviceResult = novitus.GetDeviceDLE2();

            if (getDeviceResult != null)
            {
                if (getDeviceResult.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }

            DoPayInOut(task.Sum, cashier.Name, true, viewManager);

            PluginLog.FinishMethod(PluginContext.Log, "DoPayIn :: finished.");
            return GetCashRegisterData();
        }


        /// <summary>
        /// Shared by pay-in, pay-out, replacement and the container pay-out. The sum goes to the
        /// printer unchanged, and DoContainerReturn negates its negative ResultSum before calling.
        /// The result handler then checks the printer's answer and may use the view manager.
        /// </summary>
        private void DoPayInOut(decimal sum, string cashierName, bool isPayIn, IViewManager viewManager)
        {
            if (isPayIn)
                novitus.PayIn(sum, IN_OUT_CASH, cashierName);
            else
                novitus.PayOut(sum, IN_OUT_CASH, cashierName);

            Helps.ResultHandler.CheckDoPayInOutResult(viewManager, novitus);
        }

        #endregion

        #region DoPayOut

        /// <summary>
        /// Mirror of DoPayIn with isPayIn set to false, so PayOut is sent with the task sum.
        /// </summary>
        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager)
        {
            PluginLog.StartMethod(PluginContext.Log);

            var getDeviceResult = novitus.GetDeviceDLE2();

            if (getDeviceResult != null)
            {
                if (getDeviceResult.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }

            DoPayInOut(task.Sum, cashier.Name, false, viewManager);

            PluginLog.FinishMethod(PluginContext.Log);

            return GetCashRegisterData();
        }

        #endregion

        #region DoXReport

        /// <summary>
        /// X report: sends CashRead inside WatchTimer, then uses the ENQ reply to detect failure
        /// before returning register data.
        /// </summary>
        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager)
        {
            var getDeviceResult = novitus.GetDeviceDLE2();

            if (getDeviceResult != null)
            {
                if (getDeviceResult.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }

            Utils.WatchTimer(() =>
            {
                PluginLog.StartMethod(PluginContext.Log, "");

                string cashierName = null;
                try
                {
                    // Reading Name on a null cashier throws inside the try and is swallowed.
                    // cashierName then stays null and is passed to CashRead as null.
                    cashierName = (cashier.Name != null) ? cashier.Name : null;
                }
                catch { } // Ignored

                novitus.CashRead(null, cashierName);

                // A null ENQ reply means the printer did not answer. After a one-second pause the
                // status is checked, and if the printer waits for the operator a popup is shown
                // instead of an exception; the method still returns register data.
                var result = novitus.GetDeviceENQ();

                if (result == null)
                {
                    System.Threading.Thread.Sleep(1000);

                    var getDeviceResult = novitus.GetDeviceDLE2();
                    if (getDeviceResult?.XmlDLE2Data.Waiting_user_action == "yes")
                    {
                        Log.InfoFormat("DoXReport :: Error : waiting for user action!");
                        viewManager.ShowClosePopup(PluginResources.WaitForUserAction, PluginResources.WaitForUserAction);
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);

                    // When the last command is flagged as an error, the last error code is
                    // fetched. Known codes map to their text and unknown codes to UnknownError.
                    // The DeviceException message carries both the code and the text.
                    if (result.ENQ.LastCommandError == "yes")
                    {
                        var error = novitus.GetLastError();
                        int errorCode = int.Parse(error.LastError.ResValue);
                        bool res = NovitusErr.OperationErrors.TryGetValue(errorCode, out var errorText);
                        var newError = res ? errorText : PluginResources.UnknownError;
                        Log.InfoFormat("DoXReport :: Error : " + error.LastError.ResValue + " : " + newError);

                        throw new DeviceException("DoXReport :: Error : " + error.LastError.ResValue + " : " + newError);
                    }
                }

                PluginLog.FinishMethod(PluginContext.Log, "DoXReport :: finished.");
            });

            return GetCashRegisterData();
        }

        #endregion

        #region DoZReport

        /// <summary>
        /// Daily (Z) report for today's date. Error handling is the same as in DoXReport, and
        /// afterwards the printer's cashier is logged off if one is logged in.
        /// </summary>
        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager)
        {
            var getDeviceResult = novitus.GetDeviceDLE2();

            if (getDeviceResult != null)
            {
                if (getDeviceResult.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }

            Utils.WatchTimer(() =>
            {
                PluginLog.StartMethod(PluginContext.Log, "");

                // Date format is day-month-year with dashes, e.g. the 5th of March in a given year
                // becomes '05-03-' followed by the four-digit year.
                string sToDate = DateTime.Now.ToString("dd-MM-yyyy");
                // Defaults to 'Cashier' only when no user object is given; the name is used only
                // for the logoff below.
                string cashierName = "Cashier";
                if (cashier != null)
                {
                    cashierName = cashier.Name;
                }

                novitus.DailyReport(sToDate);

                var result = novitus.GetDeviceENQ();

                if (result == null)
                {
                    System.Threading.Thread.Sleep(1000);

                    var getDeviceResult = novitus.GetDeviceDLE2();
                    if (getDeviceResult?.XmlDLE2Data.Waiting_user_action == "yes")
                    {
                        Log.InfoFormat("DoZReport :: Error : waiting for user action!");
                        viewManager.ShowClosePopup(PluginResources.WaitForUserAction, PluginResources.WaitForUserAction);
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);

                    if (result.ENQ.LastCommandError == "yes")
                    {
                        var error = novitus.GetLastError();
                        int errorCode = int.Parse(error.LastError.ResValue);
                        bool res = NovitusErr.OperationErrors.TryGetValue(errorCode, out var errorText);
                        var newError = res ? errorText : PluginResources.UnknownError;
                        Log.InfoFormat("DoZReport :: Error : " + error.LastError.ResValue + " : " + newError);

                        throw new DeviceException("DoZReport :: Error : " + error.LastError.ResValue + " : " + newError);
                    }
                }

                // The logoff uses the printer's own cash number, parsed from its reply; int.Parse
                // throws if that value is not numeric.
                var getcashierstate = novitus.CashierState();
                if (getcashierstate != null)
                {
                    if (getcashierstate.Cashier.Logged == 1)
                    {
                        novitus.CashierLogin("logoff", int.Parse(getcashierstate.Cashier.Cash_number), cashierName);
                    }
                }

                PluginLog.FinishMethod(PluginContext.Log, "DoZReport :: finished.");
            });

            return GetCashRegisterData();
        }

        #endregion

        #region FiscalOperations

        #region DoCheque

        /// <summary>
        /// Entry point for sales documents, and the order of steps matters. The printer must be
        /// ready with no receipt already open, and a retried task that the verifier finds already
        /// booked returns at once. After that come container returns (negative total), refunds,
        /// fast-replacement payments, and finally invoice or receipt fiscalisation.
        /// </summary>
        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService)
        {
            PluginLog.StartMethod(PluginContext.Log);

            CheckDeviceReady();
            Helps.ResultHandler.ChequeAlreadyOpen(novitus);

            // Must run before anything is printed. On the first attempt it stores the current
            // total income; on a retry it compares against that value, so the same cheque is not
            // fiscalised twice.
            if (IsChequeOperationSuccessful(chequeTask, context))
            {
                return GetCashRegisterData();
            }

            // Returned as-is for refunds, so a refund yields a result with no sums and no document
            // number.
            var cashRegisterResult = new CashRegisterResult();

            // Checked before the refund flag, so any task with a negative ResultSum goes to
            // DoContainerReturn, which then rejects refunds itself.
            if (IsContainerReturn(chequeTask))
            {
                return DoContainerReturn(chequeTask, viewManager);
            }
            
            if (chequeTask.IsRefund && !chequeTask.IsPaymentTypeFastReplacement)
            {
                PrintRefund(chequeTask, context);
                return cashRegisterResult;
            }

            // Fast-replacement tasks, refund or not, skip fiscal printing and only move cash.
            if (chequeTask.IsPaymentTypeFastReplacement)
            {
                return Replacement(chequeTask, viewManager);
            }

            // With the SendNipDocumentToKsef setting on, an order that already has a NIP in the
            // NIP manager may not also be sent as a Kinder or Invoice document.
            if (IsNipDocumentSendingDisabled())
                EnsureSingleNipSource(chequeTask.OrderId, chequeTask.EInvoiceType);

            // Runs before the document is printed, so the report data is attached to the order
            // even if printing fails later.
            ProcessSaveOLAP(chequeTask, operationService);
            
            // Kinder documents also take the invoice path when SendNipDocumentToKsef is on (see
            // IsInvoice). Otherwise they are printed as receipts that carry the customer code as
            // NIP (see GetNip).
            if (chequeTask.EInvoiceType == EInvoiceType.Invoice || IsInvoice(chequeTask.EInvoiceType))
            {
                return DoFiscalInvoice(chequeTask, viewManager, context);
            }

            return DoFiscalCheque(chequeTask, viewManager, context);
        }

        /// <summary>
        /// Attaches report data to the order only when a NIP is known. The data goes under the key
        /// 'Report' and is built from the NIP and the document-type label.
        /// </summary>
        private void ProcessSaveOLAP(ChequeTask chequeTask, IOperationService operationService)
        {
            PluginLog.StartMethod(Log);

            var nip = GetNipInvoice(chequeTask);
            if (string.IsNullOrEmpty(nip))
            {
                PluginLog.FinishMethod(Log, $"nip is empty.");
                return;
            }
            
            var order = operationService.TryGetOrderById(chequeTask.OrderId);
            var typeDocument = GetTypeDocument(chequeTask);
            ExternalDataItem externalDataItem = new ExternalDataItem(Models.OLAP.Create(nip, typeDocument).ToString(), true);
            PluginLog.DebugInfo(Log, $"AddOrderExternalData(Report, {externalDataItem}, order, credentials");
            operationService.AddOrderExternalData("Report", externalDataItem, order,
                operationService.GetDefaultCredentials());
            
            PluginLog.FinishMethod(Log);
        }

        /// <summary>
        /// The Invoice type gives the Invoice label; every other type, Kinder included, gives
        /// ReceiptWithNIP.
        /// </summary>
        private string GetTypeDocument(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(Log, $"chequeTask.EInvoiceType is {chequeTask.EInvoiceType}");
            
            if(chequeTask.EInvoiceType == EInvoiceType.Invoice)
            {
                PluginLog.FinishMethod(Log);
                return PluginResources.Invoice;
            }
            PluginLog.FinishMethod(Log);
            return PluginResources.ReceiptWithNIP;
        }

        /// <summary>
        /// True only when SendNipDocumentToKsef is on and the type is Kinder; with the setting off,
        /// a Kinder document stays a receipt.
        /// </summary>
        private bool IsInvoice(EInvoiceType eInvoiceType)
        {
            PluginLog.StartMethod(Log);
            var isInvoice = IsNipDocumentSendingDisabled() && eInvoiceType is EInvoiceType.Kinder;
            PluginLog.FinishMethod(Log, $"isInvoice {isInvoice}");
            return isInvoice;

        }

        /// <summary>
        /// Returns the SendNipDocumentToKsef setting as is. The Kinder-as-invoice rule, the
        /// single-NIP check and the NIP-manager lookup all depend on it.
        /// </summary>
        private bool IsNipDocumentSendingDisabled()
        {
            PluginLog.StartMethod(Log);
            var isNipDocumentSendingDisabled = _pluginCashRegister.SendNipDocumentToKsef.Value;
            PluginLog.FinishMethod(Log,$"isNipDocumentSendingDisabled is {isNipDocumentSendingDisabled}");
            return isNipDocumentSendingDisabled;
        }

        private void EnsureSingleNipSource(Guid orderId, EInvoiceType eInvoiceType)
        {
            PluginLog.StartMethod(Log, $"eInvoiceType is {eInvoiceType}");
            
            // The 'or' pattern is grouped before &&, so this reads: the type is Kinder or Invoice,
            // and the manager holds a NIP for the order.
            if (eInvoiceType is EInvoiceType.Kinder or EInvoiceType.Invoice && _nipManager.HaveNip(orderId))
            {
                PluginLog.DebugError(Log, $"Ensure single NIP source.");
                throw new PaymentActionFailedException(PluginResources.SelectOneNIP, false);
            }
            PluginLog.FinishMethod(Log);
        }

        /// <summary>
        /// Moves cash only and prints no fiscal document. A non-refund task with cash payments pays
        /// in ResultSum, and a refund with cash payments pays it out; with no cash payments nothing
        /// is sent. The whole ResultSum is used, so cash 10 plus card 5 on a non-refund pays in 15.
        /// </summary>
        private CashRegisterResult Replacement(ChequeTask chequeTask, IViewManager viewManager)
        {
            if (!chequeTask.IsRefund)
            {
                if (chequeTask.CashPayments.Count > 0)
                {
                    DoPayInOut(chequeTask.ResultSum, chequeTask.CashierName, true, viewManager);
                }
            }
            else if (chequeTask.CashPayments.Count > 0)
            {
                DoPayInOut(chequeTask.ResultSum, chequeTask.CashierName, false, viewManager);
            }

            return GetCashRegisterData();
        }

        /// <summary>
        /// Registers each payment line on the open document. Cash lines always use the Cash type,
        /// while each card line is mapped by the helper from that single payment and the default
        /// settings. Every AddPayment is checked at once, and any exception becomes
        /// PaymentActionFailedException with the same message.
        /// </summary>
        private void ProcessPayments(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(Log);

            // Only logs text the printer cannot print before and after the cheque; nothing is sent
            // to the printer.
            Helps.PluginLogHelp.LogNonSupportedTextBeforeAndAfter(chequeTask);

            try
            {
                if (chequeTask.CashPayments.Count > 0)
                {
                    foreach (var payment in chequeTask.CashPayments)
                    {
                        var sum = payment.Sum;
                        var name = payment.Name;
                        var payType = NovitusXML.PaymentType.Cash;
                        novitus.AddPayment(payType, NovitusXML.PaymentAction.AddPayment, sum, "payment", name);
                        Helps.ResultHandler.AddPaymentChequeResult(novitus, payType);
                    }
                }

                if (chequeTask.CardPayments.Count > 0)
                {
                    foreach (var payment in chequeTask.CardPayments)
                    {
                        var sum = payment.Sum;
                        var name = payment.Name;
                        var payType = Helps.PluginPaymentHelp.GetPaymentType(new List<ChequePayment> { payment }, _pluginCashRegister.GetDefaultDeviceSettings());
                        novitus.AddPayment(payType, NovitusXML.PaymentAction.AddPayment, sum, "payment", name);
                        Helps.ResultHandler.AddPaymentChequeResult(novitus, payType);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new PaymentActionFailedException(ex.Message, false);
            }

            PluginLog.FinishMethod(Log);
        }

        private void ProceedSales(IEnumerable<ChequeSale> sales, bool isFullPayment, out decimal containersPrice)
        {
            PluginLog.StartMethod(Log);

            // Container deposits are summed here instead of being printed as sale lines, so the
            // close can subtract them from the total.
            containersPrice = 0;

            try
            {
                foreach (var sale in sales)
                {
                    // Container modifiers go through AddContainer as 'out', and their absolute
                    // price times amount is added to containersPrice.
                    if (IsContainerSale(sale.ProductId))
                    {
                        containersPrice += ProcessContainerSale(sale);
                    }
                    else
                    {
                        // isFullPayment comes from GetPayment and tells the helper whether this
                        // cheque pays the whole order.
                        var newSale = Helps.PluginSaleHelp.GetSaleData(sale, _pluginCashRegister, MaxUnitName, isFullPayment);

                        ISaleProcessingStrategy strategy;

                        // Discount wins over markup: a sale with DiscountSum 5 and IncreaseSum 2
                        // uses the discount strategy. Null and zero both count as none, so a sale
                        // with neither goes through the regular strategy.
                        if (sale.DiscountSum != null && sale.DiscountSum != 0)
                        {
                            strategy = new StrategySale.DiscountSaleProcessingStrategy();
                        }
                        else if (sale.IncreaseSum != null && sale.IncreaseSum != 0)
                        {
                            strategy = new StrategySale.MarkupSaleProcessingStrategy();
                        }
                        else
                        {
                            strategy = new StrategySale.RegularSaleProcessingStrategy();
                        }

                        strategy.ProcessSale(novitus, newSale);

                        // Checks the printer's answer for this item before the next item is sent.
                        Helps.ResultHandler.AddItemChequeResult(novitus, sale, sale.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while adding items, from the printer, the helper or the handler, is
                // turned into PaymentActionFailedException with the original message.
                throw new PaymentActionFailedException(ex.Message, false);
            }

            PluginLog.FinishMethod(Log);
        }


        private string GetCashierInfo(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(Log);
            
            // A null settings object or value counts as off, so the name is printed only when the
            // flag is explicitly true.
            if (_pluginCashRegister?.PrintCashierName?.Value == true)
            {
                var cashierInfo = chequeTask.CashierName;
                PluginLog.FinishMethod(Log, cashierInfo);
                return cashierInfo;
            }

            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            
            string result;
            if (order != null)
            {
                // An order without a cashier yields an empty string, not the fallback below.
                result = order.Cashier?.Code ?? string.Empty;
            }
            else
            {
                PluginLog.DebugError(Log, $"order is null");
                // Fallback when the order is not found: the cashier id written as 32 hexadecimal
                // digits with the hyphens removed.
                result = chequeTask.CashierId.ToString().Replace("-", "");
            }    
            
            PluginLog.FinishMethod(Log, result);
            return result;
        }

        #region DoContainersReturn

        /// <summary>
        /// A null setting or null value counts as off, so no popup is shown.
        /// </summary>
        private bool NeedShowConfirmMessage => _pluginCashRegister?.ShowContainerMessage?.Value == true;

        /// <summary>
        /// Container return: refunds are rejected and an optional confirmation is asked first. The
        /// method then opens a receipt, adds every sale as an incoming container and closes it as a
        /// container document. Finally it pays the deposit out of the drawer and clears the order's
        /// NIP.
        /// </summary>
        public CashRegisterResult DoContainerReturn(ChequeTask chequeTask, IViewManager viewManager)
        {
            PluginLog.StartMethod(Log);

            // Stays 0: return lines are not deducted here. CloseFiscalCheque sends CloseContainer
            // for a negative total, and that call takes no total.
            decimal containersPrice = 0;

            if (chequeTask.IsRefund)
            {
                PluginLog.DebugError(Log, "Container returns are not supported.");
                throw new PaymentActionCancelledException(PluginResources.ContainerReturnsNotSupported, false);
            }

            // Pressing cancel in the popup throws before anything is sent to the printer.
            if (NeedShowConfirmMessage)
            {
                ProcessConfirmMessage(viewManager);
            }

            // If the receipt cannot be opened, the return is abandoned and current data returned,
            // with no pay-out and the NIP left in place.
            if (!OpenFiscalReceipt())
            {
                return GetCashRegisterData();
            }

            ProcessContainerReturn(chequeTask);

            CloseFiscalCheque(chequeTask, containersPrice);

            // ResultSum is negative on this path, so the pay-out gets a positive amount; e.g.
            // ResultSum −1.50 pays out 1.50.
            var resultSum = chequeTask.ResultSum * -1;
            DoPayInOut(resultSum, chequeTask.CashierName, false, viewManager);

            PluginLog.FinishMethod(Log);
            _nipManager.CleanNip(chequeTask.OrderId);
            return GetCashRegisterData();
        }

        private void ProcessConfirmMessage(IViewManager viewManager)
        {
            PluginLog.StartMethod(Log);

            var confirmResult = viewManager.ShowOkCancelPopup(PluginResources.Container, PluginResources.СonfirmCntainerOperation);
            PluginLog.DebugInfo(Log, "confirmResult is", confirmResult);

            if (!confirmResult)
            {
                PluginLog.DebugWarn(Log, "CanceledByUser");
                throw new PaymentActionFailedException(PluginResources.CanceledByUser, false);
            }
            PluginLog.FinishMethod(Log);
        }

        private void ProcessContainerReturn(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(Log);

            // Every sale in the task is treated as a container here without calling
            // IsContainerSale. Each one is added as incoming, with its absolute unit price and its
            // quantity (default 1).
            foreach (ChequeSale sale in chequeTask.Sales)
            {
                PluginLog.DebugInfo(Log, $"AddContainer(\"storno\", {Math.Abs(sale.Price.GetValueOrDefault())}, \"in\", {sale.Amount.GetValueOrDefault(DefaultAmount)})");
                novitus.AddContainer("sale", Math.Abs(sale.Price.GetValueOrDefault()), "in", sale.Amount.GetValueOrDefault(DefaultAmount));
            }

            PluginLog.FinishMethod(Log);
        }

        private bool IsContainerReturn(ChequeTask chequeTask)
        {
            return chequeTask.ResultSum < 0;
        }

        /// <summary>
        /// Отработка транзакций контейнера
        /// </summary>
        private decimal ProcessContainerSale(ChequeSale sale)
        {
            PluginLog.StartMethod(Log);

            PluginLog.DebugInfo(Log, $"AddContainer(\"sale\", {Math.Abs(sale.Price.GetValueOrDefault() * sale.Amount.GetValueOrDefault(DefaultAmount))}, \"out\", {sale.Amount.GetValueOrDefault(DefaultAmount)})");
            // The value sent and returned is the absolute value of price times amount, registered
            // as outgoing; e.g. price −0.50 with amount 3 gives 1.50. A null price counts as 0.
            novitus.AddContainer("sale", Math.Abs(sale.Price.GetValueOrDefault() * sale.Amount.GetValueOrDefault(DefaultAmount)), "out", sale.Amount.GetValueOrDefault(DefaultAmount));
            var containersPrice = Math.Abs(sale.Price.GetValueOrDefault() * sale.Amount.GetValueOrDefault(DefaultAmount));

            PluginLog.FinishMethod(Log);
            return containersPrice;
        }

        /// <summary>
        /// Only modifiers tagged with group 'container' and value 'container' count. An unknown
        /// product (null) or any other product type is a regular sale.
        /// </summary>
        private bool IsContainerSale(Guid productId)
        {
            IProduct product = PluginContext.Operations.TryGetProductById(productId);

            if (product?.Type == ProductType.Modifier)
            {
                if (product.ProductTags.Any(x => x.Group.Name == "container" && x.Value == "container"))
                {
                    return true;
                }
            }

            return false;

        }

        #endregion DoContainersReturn

        #region DoFiscalCheque

        /// <summary>
        /// Receipt path. It opens a receipt, adds sales and then payments, and closes with the
        /// total minus container deposits. It then reads register data and clears the order's NIP.
        /// A failed open returns register data without printing anything.
        /// </summary>
        public CashRegisterResult DoFiscalCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext)
        {

            PluginLog.StartMethod(Log);

            if (!OpenFiscalReceipt())
            {
                return GetCashRegisterData();
            }

           var isFullPayment = GetPayment(chequeTask);

            ProceedSales(chequeTask.Sales, isFullPayment, out var containersPrice);

            ProcessPayments(chequeTask);

            CloseFiscalCheque(chequeTask, containersPrice);

            // Read before the NIP is cleared, so a printer error here leaves the NIP in the
            // manager.
            var getCashRegisterData = GetCashRegisterData();


            Log.InfoFormat("DoInvoice :: Ok");
            _nipManager.CleanNip(chequeTask.OrderId);
            return getCashRegisterData;
        }

        /// <summary>
        /// True when this cheque's total equals the order's total, i.e. it pays the whole order;
        /// e.g. order 40 and cheque 25 gives false.
        /// </summary>
        private static bool GetPayment(ChequeTask chequeTask)
        {
            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            return order.ResultSum == chequeTask.ResultSum;
        }

        /// <summary>
        /// Sends 'begin' in online mode and lets the result handler decide success. Callers treat
        /// false as nothing to print and return register data.
        /// </summary>
        private bool OpenFiscalReceipt()
        {
            PluginLog.StartMethod(Log);

            novitus.OpenReceipt("begin", "online");

            var result = Helps.ResultHandler.OpenChequeResult(novitus);

            PluginLog.FinishMethod(Log, "Receipt Open " + (result ? "OK" : "NO") + ".");
            return result;
        }

        /// <summary>
        /// Total is ResultSum minus containersPrice; e.g. ResultSum 20.00 with a 1.50 deposit
        /// closes at 18.50. The close uses one copy, an empty print-copy flag, an empty customer
        /// name and an empty NonFiscalLine. NIP and cashier text come from GetNip and
        /// GetCashierInfo.
        /// </summary>
        private void CloseFiscalCheque(ChequeTask chequeTask, decimal containersPrice)
        {
            PluginLog.StartMethod(Log);

            var printCopy = "";
            int copies = 1;
            decimal total = chequeTask.ResultSum - containersPrice;

            try
            {
                var nonFiscalLine = new NonFiscalLine();
                var customerName = string.Empty;
                var customerTaxID = GetNip(chequeTask);
                var cashierInfo = GetCashierInfo(chequeTask);

                // Negative totals close as a container document, which receives neither the total
                // nor the NIP.
                if (IsContainerReturn(chequeTask))
                {
                    novitus.CloseContainer("close", printCopy, copies, cashierInfo);
                }
                else
                {
                    novitus.CloseReceipt("close", printCopy, copies, cashierInfo, total, null, customerTaxID, customerName, nonFiscalLine);
                }

                // Checks the close. Any exception, from the printer or the handler, is logged and
                // rethrown as PaymentActionFailedException with its message.
                Helps.ResultHandler.ClosedChequeResult(novitus);
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(Log, "ERROR:", ex);
                throw new PaymentActionFailedException(ex.Message, false);
            }

            PluginLog.FinishMethod(Log);
        }

        /// <summary>
        /// Receipt NIP. A NIP from the manager wins, but only with SendNipDocumentToKsef on.
        /// Otherwise the customer code is used, but only for Kinder documents; in every other case
        /// the empty string from GetNipFromButton is returned.
        /// </summary>
        private string GetNip(ChequeTask chequeTask)
        {
            var customerTaxID = GetNipFromButton(chequeTask.OrderId);

            if(!string.IsNullOrEmpty(customerTaxID))
            {
                PluginLog.FinishMethod(Log, "customerTaxID is " + customerTaxID);
                return customerTaxID;
            }

            if (chequeTask.EInvoiceType == EInvoiceType.Kinder && chequeTask.CustomerDetailsInfo != null && !string.IsNullOrEmpty(chequeTask.CustomerDetailsInfo.Code))
            {
                customerTaxID = chequeTask.CustomerDetailsInfo.Code;
            }

            PluginLog.FinishMethod(Log, "customerTaxID is " + customerTaxID);

            return customerTaxID;
        }

        /// <summary>
        /// Returns the manager's NIP for the order only when SendNipDocumentToKsef is on and one is
        /// stored; otherwise it returns an empty string.
        /// </summary>
        private string GetNipFromButton(Guid orderId)
        {
            PluginLog.StartMethod(Log);
            var nipFromButton = string.Empty;
            if (_pluginCashRegister.SendNipDocumentToKsef.Value)
            {
                if(_nipManager.HaveNip(orderId))
                {
                    nipFromButton = _nipManager.GetNip(orderId);
                }
                return nipFromButton;
            }
            return nipFromButton;
        }
        
        /// <summary>
        /// Like GetNip, but the customer code is taken for any document type. It feeds the report
        /// data, so an order with customer details gets report data even when it is printed as a
        /// plain receipt.
        /// </summary>
        private string GetNipInvoice(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(Log);
            string customerNip = GetNipFromButton(chequeTask.OrderId);

            if (!string.IsNullOrEmpty(customerNip))
            {
                PluginLog.FinishMethod(Log, $"nip is {customerNip}");
                return customerNip;
            }

            if (chequeTask.CustomerDetailsInfo != null && !string.IsNullOrEmpty(chequeTask.CustomerDetailsInfo.Code))
            {
                customerNip = chequeTask.CustomerDetailsInfo.Code;
                PluginLog.FinishMethod(Log, $"nip is {customerNip}");
                return customerNip;
            }
            
            PluginLog.FinishMethod(Log, $"nip Empty");
            return String.Empty;
        }

        #endregion DoFiscalCheque

        #region DoFiscalInvoice

        /// <summary>
        /// Invoice path, in the same order as the receipt path, but it opens an invoice with
        /// customer data and closes it with the customer name. It reports the task's invoice number
        /// as the document number and clears the order's NIP.
        /// </summary>
        public CashRegisterResult DoFiscalInvoice(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext)
        {
            PluginLog.StartMethod(Log);

            // Only an explicit false disables invoices; a null setting value still prints them.
            // When invoices are disabled, the NIP is cleared and the task falls back to cash-only
            // Replacement.
            if (_pluginCashRegister.InvoiceModeEnabled?.Value == false)
            {
                PluginLog.FinishMethod(Log, $"InvoiceModeEnabled = false");
                _nipManager.CleanNip(chequeTask.OrderId);
                return Replacement(chequeTask, viewManager);
            }

            if (!OpenFiscalInvoice(chequeTask))
            {
                return GetCashRegisterData();
            }

            var isFullPayment = GetPayment(chequeTask);

            ProceedSales(chequeTask.Sales, isFullPayment, out var containersPrice);

            ProcessPayments(chequeTask);

            CloseFiscalInvoice(chequeTask, containersPrice);

            // The returned document number is the invoice number from the task, not the printer's
            // last receipt number.
            var getCashRegisterData = GetCashRegisterData(chequeTask.EInvoiceNumber);

            PluginLog.FinishMethod(Log);
            _nipManager.CleanNip(chequeTask.OrderId);
            return getCashRegisterData;
        }

        /// <summary>
        /// Requires an invoice number, and InitCustomerData throws when customer details are
        /// missing or invalid. The payment date is the order's open date and the invoice date is
        /// today, both written day-month-year. An order opened before midnight and invoiced after
        /// it therefore has a payment date one day before the invoice date.
        /// </summary>
        private bool OpenFiscalInvoice(ChequeTask chequeTask)
        {

            PluginLog.StartMethod(Log);

            if (chequeTask.EInvoiceNumber == null)
            {
                PluginLog.DebugError(Log, "chequeTask.EInvoiceNumber is null");
                throw new PaymentActionFailedException(PluginResources.InvoiceNumberIsNotSpecified, false);
            }

            var orderTime = PluginContext.Operations.GetOrderById(chequeTask.OrderId).OpenTime.Date;
            var paymentDate = orderTime.ToString("dd-MM-yyyy");
            var invoiceDate = DateTime.Now.ToString("dd-MM-yyyy");
            InvoiceData.OptionData optionData = Helps.PluginOptionDataHelp.GetOptionData();
            var copies = GetCopies();
            InitCustomerData(chequeTask, out var customerTaxId, out InvoiceData.CustomerData customerData);
            var invoicePaymentDueDate = Helps.PluginSaleInvoiceHelp.SetInvoicePaymentDueDate(chequeTask, _pluginCashRegister);
            var paymentName = GetPaymentName(chequeTask);

            novitus.OpenInvoice("invoice", "begin", chequeTask.EInvoiceNumber, customerTaxId, null, paymentName, invoiceDate, null, null, copies, null, "yes", "info", "info", null, paymentDate, null, invoicePaymentDueDate, customerData, optionData);

            var result = Helps.ResultHandler.OpenChequeResult(novitus);

            PluginLog.FinishMethod(Log, "Receipt Open " + (result ? "OK" : "NO") + ".");
            return result;
        }
        
        /// <summary>
        /// Card and cash together give the card value, a comma and the cash value; card alone gives
        /// card. Any other case gives cash, including a task with no payments.
        /// </summary>
        private string GetPaymentName(ChequeTask chequeTask)
        {
            if(chequeTask.CardPayments.Count > 0 && chequeTask.CashPayments.Count > 0)
            {
                return Enums.PaymentType.Card.GetEnumMemberValue() + ", " + Enums.PaymentType.Cash.GetEnumMemberValue();
            }
            
            if(chequeTask.CardPayments.Count > 0)
            {
                return Enums.PaymentType.Card.GetEnumMemberValue();
            }
            return Enums.PaymentType.Cash.GetEnumMemberValue();
        }

        /// <summary>
        /// Fills the tax id and a structured address from the customer details. The details must
        /// exist, and the validator must accept name, tax id and address; otherwise
        /// PaymentActionFailedException is thrown before anything reaches the printer.
        /// </summary>
        private static void InitCustomerData(ChequeTask chequeTask, out string customerTaxID, out InvoiceData.CustomerData customerData)
        {
            PluginLog.StartMethod(Log);
            
            if(chequeTask.CustomerDetailsInfo == null)
            {
                PluginLog.DebugError(Log, "chequeTask.CustomerDetailsInfo is null");
                throw new PaymentActionFailedException(PluginResources.CompanyInfoIsEmpty, false);
            }

            var customerName = chequeTask.CustomerDetailsInfo.Name;
            customerTaxID = chequeTask.CustomerDetailsInfo.Code;
            var customerAddress = Utils.GetCustomerAddress(chequeTask.CustomerDetailsInfo);
            customerData = Helps.PluginCustomerHelp.GetCustomerData(customerAddress);

            if (!Helps.CustomerValidator.CheckCustomer(customerName, customerTaxID, customerAddress))
            {
                PluginLog.DebugError(Log, "CustomerValidator is false");
                throw new PaymentActionFailedException(PluginResources.PleaseCheckInvoiceData,false);
            }

            PluginLog.FinishMethod(Log);
        }

        /// <summary>
        /// Same total rule as the receipt, ResultSum minus containersPrice, but the customer name
        /// from the details is passed to the close. Any exception is logged and rethrown as
        /// PaymentActionFailedException.
        /// </summary>
        private void CloseFiscalInvoice(ChequeTask chequeTask, decimal containersPrice)
        {
            PluginLog.StartMethod(Log);

            var printCopy = "";
            var copies = 1;
            var total = chequeTask.ResultSum - containersPrice;

            try
            {
                var cashierInfo = GetCashierInfo(chequeTask);

                novitus.CloseInvoice("close", printCopy, copies, cashierInfo, total, chequeTask.CustomerDetailsInfo.Name);
                Helps.ResultHandler.ClosedChequeResult(novitus);
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(Log, "ERROR", ex);
                throw new PaymentActionFailedException(ex.Message, false);
            }

            PluginLog.FinishMethod(Log);
        }

        /// <summary>
        /// Converts the configured count to the value the invoice call expects. An unset count
        /// gives '-1', a count of 2 gives '1', and a count of 1 gives '0'.
        /// </summary>
        private string GetCopies()
        {
            PluginLog.StartMethod(Log);

            string copies = "-1";

            if (_pluginCashRegister.InvoiceCopiesCounts.Value != null)
            {
                PluginLog.DebugInfo(Log, "_pluginCashRegister.InvoiceCopiesCounts.Value is", _pluginCashRegister.InvoiceCopiesCounts.Value);
                var copy = Convert.ToInt32(_pluginCashRegister.InvoiceCopiesCounts.Value);
                copy--; // в новитусе 0 это 1 копия, посему, сдвигаем на 1
                copies = copy.ToString();
            }
            PluginLog.FinishMethod(Log, "copies is", copies);

            return copies;
        }

        #endregion DoFiscalInvoice

        #endregion FiscalOperations

        #region Properties

        /// <summary>
        /// Currency decimal digits of the host terminal's culture, read again on each access.
        /// </summary>
        private int DecimalDigits => PluginContext.Operations.GetHostTerminalSettings().Culture.NumberFormat.CurrencyDecimalDigits;
        #endregion Properties
        #endregion FiscalOperations

        #region GetCashRegisterData

        /// <summary>
        ///     Получить и передать в braratroFront информацию по чеку
        /// </summary>
        public CashRegisterResult GetCashRegisterData()
        {
            PluginLog.StartMethod(PluginContext.Log);

            // Unlike the guards elsewhere, a null status reply throws DeviceNotReady here. A
            // printer waiting for the operator throws too, so any operation that ends with this
            // call fails if the printer needs attention right after it.
            var result = novitus.GetDeviceDLE2() ?? throw new DeviceException(PluginResources.DeviceNotReady);

            if (result.XmlDLE2Data.Waiting_user_action == "yes")
            {
                throw new DeviceException(PluginResources.WaitForUserAction);
            }

            GetTotalIncomeSum(out var checkout, out var cashSum, out var totalIncomeSum);

            // An empty last-receipt number is only logged; the result is still built with it.
            if (string.IsNullOrEmpty(checkout?.XmlCheckoutData._lastreceipt))
            {
                Log.Error(MethodBase.GetCurrentMethod().Name + ": perhaps the documentNumber is null");
            }

            // Cash on hand and the sum of PTU totals fill the two sums. The session id is the
            // printer's unique number and the timestamp is the checkout date as text.
            var cashRegisterResult = new CashRegisterResult(
                cashSum,                                                        // decimal? totalCash                           
                totalIncomeSum,                                                 // decimal? totalSales
                null,                                                           // int? drawerId
                checkout?.XmlCheckoutData._uniqueno,                            // string sessionId
                checkout?.XmlCheckoutData._lastreceipt,                         // string documentNumber
                null,                                                           // int? terminalNumber
                null,                                                           // int? approvalCode
                checkout?.XmlCheckoutData._date.ToString(),                     // string timestamp
                null,                                                           // string truncatedCardNumber
                null,                                                           // string bankTerminalId
                null                                                            // bool? goodsPresented
                );

            PluginLog.FinishMethod(PluginContext.Log, "CashRegisterResult is", cashRegisterResult);
            return cashRegisterResult;
        }

        private void GetTotalIncomeSum(out GetCheckoutResult checkout, out decimal cashSum, out decimal totalIncomeSum)
        {
            PluginLog.StartMethod(PluginContext.Log);

            checkout = null;

            cashSum = default;
            totalIncomeSum = default;

            int countTryGetCheckOut = 0;
            // Polls up to COUNT_TRY_GET_CHECK_OUT times with 500 ms pauses. The counter advances
            // only inside the interpolated log message, so that call is part of the loop logic.
            // E.g. three null reads take about 1.5 s and end in DeviceNotReady.
            while (countTryGetCheckOut < COUNT_TRY_GET_CHECK_OUT && checkout == null)
            {
                checkout = novitus.GetCheckout();
                if (checkout != null)
                {
                    break;
                }
                System.Threading.Thread.Sleep(500);
                PluginLog.DebugInfo(PluginContext.Log, $"{countTryGetCheckOut++} > COUNT_TRY_GET_CHECK_OUT && checkout is null");
            }

            if (checkout == null)
            {
                throw new DeviceException(PluginResources.DeviceNotReady);
            }

            // The cash text is used as the format string, so only brace sequences inside it would
            // change it; the other arguments fill no placeholders.
            string cashSumRequest = string.Format(checkout.XmlCheckoutData._cash, "F2", CultureInfo.CurrentCulture);

            // Parsed with '.' as the separator and only AllowDecimalPoint. '123.45' gives 123.45,
            // while a sign, a thousands separator or a comma fails and throws DeviceNotReady.
            if (cashSumRequest == null || !decimal.TryParse(cashSumRequest, NumberStyles.AllowDecimalPoint, new NumberFormatInfo { NumberDecimalSeparator = "." }, out cashSum))
            {
                PluginLog.DebugError(PluginContext.Log, "cashSumRequest is null");
                throw new DeviceException(PluginResources.DeviceNotReady);
            }

            // Total income is the sum of all PTU totals; e.g. A 100.00 plus B 23.00 with the
            // others at 0 gives 123.00. The verifier compares this value between attempts.
            totalIncomeSum = checkout.XmlCheckoutData._ptuData.Sum(x => x._ptuValue);

            PluginLog.FinishMethod(PluginContext.Log);
        }

        /// <summary>
        /// Invoice variant: the same register data, with the document number replaced by the given
        /// invoice number.
        /// </summary>
        public CashRegisterResult GetCashRegisterData(string invoiceDocumentNumber)
        {
            PluginLog.StartMethod(Log, "invoiceDocumentNumber is", invoiceDocumentNumber);

            CashRegisterResult cashRegisterResult = GetCashRegisterData();
            cashRegisterResult.DocumentNumber = invoiceDocumentNumber;

            PluginLog.FinishMethod(Log);
            return cashRegisterResult;
        }

        #endregion

        #region GetCashRegisterStatus

        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask cashRegisterStatusTask)
        {
            PluginLog.StartMethod(PluginContext.Log);

            var getDeviceResult = novitus.GetDeviceDLE2();

            if (getDeviceResult != null)
            {
                if (getDeviceResult.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }

            var statusBarInfo = "Printer Online";
            var extendedStatus = string.Empty;
            int errorCode = 0;

            // The status is read a second time; a null reply here reports 'Printer Online' with an
            // empty extended status.
            var result = novitus.GetDeviceDLE2();
            if (result != null)
            {
                // Checks run in sequence and each one overwrites the previous text, so the last
                // true flag wins; offline with paper near end reports 'Paper Near End'. ErrorCode
                // is always 0.
                if (result.XmlDLE2Data.Online == "no")
                {
                    extendedStatus = "Novitus is Offline.";
                    statusBarInfo = "Printer Offline";
                }
                if (result.XmlDLE2Data.Papererror == "yes")
                {
                    extendedStatus = "Peper Error.";
                    statusBarInfo = "Paper Error";
                }
                if (result.XmlDLE2Data.Printererror == "yes")
                {
                    extendedStatus = "Printer Error.";
                    statusBarInfo = "Printer Error";
                }
                if (result.XmlDLE2Data.Paper_near_end == "yes")
                {
                    extendedStatus = "Paper Near End.";
                    statusBarInfo = "Paper Near End";
                }

                PluginLog.FinishMethod(PluginContext.Log);

                return new CashRegisterStatus() { StatusBarInfo = statusBarInfo, ErrorCode = errorCode, ExtendedStatus = extendedStatus };
            }
            
            PluginLog.FinishMethod(PluginContext.Log);
            
            return new CashRegisterStatus() { StatusBarInfo = statusBarInfo, ErrorCode = errorCode, ExtendedStatus = extendedStatus };
            
        }

        #endregion

        #region IsDrawerOpened

        /// <summary>
        /// Only the exact state 'open' counts; a null reply or any other state reports closed. The
        /// flag is set inside the WatchTimer action and read after WatchTimer returns.
        /// </summary>
        public bool IsDrawerOpened()
        {
            var getDeviceResult = novitus.GetDeviceDLE2();

            if (getDeviceResult != null)
            {
                if (getDeviceResult.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }

            bool opened = false;

            Utils.WatchTimer(() =>
            {
                PluginLog.StartMethod(PluginContext.Log);

                var res = novitus.GetDrawerStatus();
                if (res != null)
                {
                    if (res._drawerStatus._state == "open")
                        opened = true;
                }

                PluginLog.FinishMethod(PluginContext.Log);
            });

            return opened;
        }

        #endregion

        #region IDevice

        /// <summary>
        /// Fixed plugin name, the same for every instance; DeviceId tells the instances apart.
        /// </summary>
        public string DeviceName => GlobalConst.NamePlugin;
        public Guid DeviceId { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves all four services with GetRequiredService, which throws when one is not
        /// registered, and takes a worker at once; only Start opens its port.
        /// </summary>
        private NovitusCashRegister(Guid deviceId, IServiceProvider serviceProvider)
        {
            _novitusConnectionManager = serviceProvider.GetRequiredService<INovitusConnectionManager>();
            _pluginCashRegister = serviceProvider.GetRequiredService<IPluginCashRegisterSettings>();
            _pluginContextWrapper = serviceProvider.GetRequiredService<IPluginContextWrapper>();
            _nipManager = serviceProvider.GetRequiredService<INipManager>();
            
            _log = _pluginContextWrapper.Log;
            DeviceId = deviceId;

            novitus = _novitusConnectionManager.GetNovitusWorker();
        }

        #endregion

        /// <summary>
        /// Factory for the private constructor; the device id becomes DeviceId and appears in every
        /// log line.
        /// </summary>
        internal static ICashRegister Create(Guid deviceId, IServiceProvider serviceProvider)
        {
            return new NovitusCashRegister(deviceId, serviceProvider);
        }

        #region GetDeviceInfo

        /// <summary>
        /// Reports the current lifecycle state, the state's name as the comment, and the stored
        /// device settings; nothing is sent to the printer.
        /// </summary>
        public DeviceInfo GetDeviceInfo()
        {
            PluginContext.Log.Info($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'");
            return new DeviceInfo
            {
                State = state,
                Comment = state.ToString(),
                Settings = _pluginCashRegister.DeviceSettings
            };
        }

        #endregion

        #region Methods

        #region CheckStarted

        /// <summary>
        /// Throws DeviceNotStartedException in any state other than WorkingNormal, including
        /// Starting and FailDetected.
        /// </summary>
        private void CheckStarted()
        {
            if (this.state != Front.Api.Data.Device.State.WorkingNormal)
                throw new DeviceNotStartedException("Device not started");
        }

        #endregion

        #region GetQueryInfo

        /// <summary>
        /// Advertises one custom command, whose code string DirectIo compares against.
        /// </summary>
        public QueryInfoResult GetQueryInfo()
        {
            PluginLog.StartMethod(PluginContext.Log, "Device: Get query info.", DeviceName);

            var commandList = new List<SupportedCommand>();
            var command = new SupportedCommand("DirectChequeCancelation", "Cheque Cancel");
            commandList.Add(command);

            return new QueryInfoResult(commandList, false);
        }

        #endregion

        #region DirectIo

        /// <summary>
        /// Only the DirectChequeCancelation code does anything; any other code returns an empty
        /// result. The receipt is cancelled here and again inside DirectChequeCancelation, which
        /// also checks the operator state.
        /// </summary>
        public DirectIoResult DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager)
        {
            PluginContext.Log.Info($"Device:: DirectIo : '{DeviceName} ({DeviceId})'. Command : {task.CommandCode}.");

            var result = new DirectIoResult();

            if (_novitusConnectionManager != null)
            {
                if (task.CommandCode.ToString() == "DirectChequeCancelation")
                {
                    novitus.CancelReceipt();
                    result = DirectChequeCancelation();
                }
            }
            else
            {
                result.ResultData = new Dictionary<string, string>() { { "Message", "Device not connected or not response" } };
                PluginContext.Log.Error("Device:: DirectIo : Device not connected or not response");
            }

            return result;

        }

        #endregion DriectIo

        /// <summary>
        /// Marking checks, bill cheques and customer-display calls are not handled by this driver:
        /// this member and the next three throw NotSupportedException.
        /// </summary>
        public CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task)
        {
            throw new NotSupportedException();
        }

        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager)
        {
            throw new NotSupportedException();
        }

        public void CustomerDisplayIdle(TimeSpan timeToIdle)
        {
            throw new NotSupportedException();
        }

        public void CustomerDisplayText(CustomerDisplayTextTask task)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fixed capability set returned to the host; nothing is read from the printer or from the
        /// settings.
        /// </summary>
        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            var driverSettings = new CashRegisterDriverParameters
            {
                CanPrintText = true,     // Признак, поддерживает ли драйвер печать неформатированного текста
                CanPrintBarcode = true,  // Признак, поддерживает ли драйвер печать штрихкода
                CanPrintLogo = true,     // Признак, поддерживает ли драйвер печать логотипа
                CanPrintQRCode = true,     // Признак, поддерживает ли драйвер печать QR-кода
                CanUseFontSizes = false,   // Признак, поддерживает ли драйвер печать шрифтами разного размера
                Font0Width = 44,           // Размер шрифта 0 (Стандартный) для нефискальной печати
                Font1Width = 42,           // Размер шрифта 1 (Зкатый) для нефискальной печати
                Font2Width = 22,           // Размер шрифта 2 (Широкий) для нефискальной печати

                IsCancellationSupported = false, // Поддерживается ли операция аннулирования чека
                ZeroCashOnClose = false,         // Требуется ли обнулять сумму наличных в кассе при пробитии Z-отчета
                IsBillTaskSupported = true,   // Поддерживается ли оперция пробития частичной оплаты со сдачей
                IsRegisterStatusSupported = false,                         // Поддерживается ли операция получения состояния кассы
                SupportsPayInAfterSessionClose = false,                    // Признак, поддерживает ли драйвер внесение средств после Z-отчета
                PrintNonFiscalPrepayCheque = false,                        // Признак, нужно ли печатать дополнительные чеки с предварительной оплатой
                PrintDetailedChequeWithPrepay = false,                     // Признак, нужно ли печатать расширенный чек пользователя с предварительной оплатой
                IsCustomDuplicateCheckSupported = true,                    // Признак, поддерживает ли драйвер печать дубликата чека без фискализации
                IsBuyChequeSupported = true                                // Признак, поддерживает ли драйвер чек покупки
            };

            return driverSettings;
        }

        #endregion

        /// <summary>
        /// Throws only when the printer reports that it waits for user action; a null status reply
        /// passes.
        /// </summary>
        private void CheckDeviceReady()
        {
            var result = novitus.GetDeviceDLE2();
            if (result != null)
            {
                if (result.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }
        }

        #region OpenDrawer

        /// <summary>
        /// Status guard, then a drawer pulse sent inside WatchTimer; the printer's answer is not
        /// checked.
        /// </summary>
        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            var result = novitus.GetDeviceDLE2();
            if (result != null)
            {
                if (result.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }

            Utils.WatchTimer(() =>
            {
                PluginLog.StartMethod(PluginContext.Log);

                novitus.OpenCashDrawer();

                PluginLog.FinishMethod(PluginContext.Log);
            });
        }

        #endregion

        #region OperationVerifier

        #region IsChequeOperationSuccessful

        /// <summary>
        ///     Основной распознователь чеков
        /// </summary>
        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, IOperationDataContext operationDataContext)
        {
            PluginLog.StartMethod(PluginContext.Log);

            // Custom data on the operation context survives retries of the same operation. If none
            // is stored, the current total income is saved and false is returned, so the cheque
            // gets printed. If a value is stored, it is compared with the current one.
            var stateBefore = GetStateBefore(operationDataContext);

            var currentState = GetCurrentState();

            if (stateBefore != null)
            {
                if (IsChequeOperationSuccessful(chequeTask, stateBefore, currentState))
                {
                    PluginLog.FinishMethod(PluginContext.Log, $"Checking success for operation {chequeTask.Id}, previous operation attempt successful.");
                    return true;
                }

                PluginLog.DebugInfo(PluginContext.Log, $"Checking success for operation {chequeTask.Id}, previous operation attempt unsuccessful, continuing.");
            }
            else
            {
                PluginLog.DebugInfo(PluginContext.Log, $"stateBefore == null, setting customData for operation {chequeTask.Id}");
                // Saved before printing, so a retry after a failure part-way through compares
                // against the total from before the first attempt.
                operationDataContext.SetCustomData(Models.VerifierState.SerializeState(currentState));
            }

            PluginLog.FinishMethod(PluginContext.Log);
            return false;
        }

        /// <summary>
        ///     Проверка на корректность фискализации чеков
        /// </summary>
        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, Models.VerifierState stateBefore, Models.VerifierState currentState)
        {
            PluginLog.StartMethod(Log);

            // The expected change in total income is cash plus all card sums; e.g. cash 10 and
            // card 15 give 25, or −25 for a refund. The cash-only figure is passed on as the
            // expected cash difference.
            var paymentsSum = chequeTask.CashPayment;

            var signedPaymentsSum = chequeTask.CashPayment + chequeTask.CardPayments.Sum(item => item.Sum);

            if (chequeTask.IsRefund)
            {
                paymentsSum = -paymentsSum;
                signedPaymentsSum = -signedPaymentsSum;
            }

            var isChequeOperationSuccessful = IsChequeOperationSuccessful(stateBefore, currentState, paymentsSum, signedPaymentsSum);

            PluginLog.FinishMethod(Log, "isChequeOperationSuccessful is", isChequeOperationSuccessful);
            return isChequeOperationSuccessful;
        }

        private bool IsChequeOperationSuccessful(Models.VerifierState stateBefore, Models.VerifierState currentState, decimal expectedCashSumDiff, decimal expectedTotalIncomeSumDiff)
        {
            // True when either total is missing or the totals moved by exactly the expected
            // amount. E.g. 1000 before, 1025 now and 25 expected means already booked, and
            // DoCheque returns without printing. Only total income is compared.
            if (!currentState.TotalIncomeSum.HasValue || !stateBefore.TotalIncomeSum.HasValue || currentState.TotalIncomeSum - stateBefore.TotalIncomeSum.Value == expectedTotalIncomeSumDiff)
            {
                PluginLog.DebugInfo(PluginContext.Log, $"Total income sum deviation: expected diff: {expectedTotalIncomeSumDiff}, but actual diff is: {currentState.TotalIncomeSum.Value - stateBefore.TotalIncomeSum.Value}");
                return true;
            }
            return false;
        }

        #endregion

        #region State

        /// <summary>
        ///     Получить текущее состояние кассы
        /// </summary>
        private Models.VerifierState GetCurrentState()
        {
            PluginLog.StartMethod(Log);
            // Reuses the checkout polling, so reading state can throw DeviceNotReady before
            // anything is printed.
            GetTotalIncomeSum(out _, out var _, out var totalIncomeSum);
            PluginLog.FinishMethod(Log, $"totalIncomeSum is:", totalIncomeSum);
            return new Models.VerifierState
            {
                TotalIncomeSum = totalIncomeSum
            };
        }

        /// <summary>
        ///     Получить предыдущее состояние кассы, если есть
        /// </summary>
        private static Models.VerifierState GetStateBefore(IOperationDataContext operationDataContext)
        {
            PluginLog.StartMethod(Log);
            // Null or empty custom data means there was no earlier attempt.
            var stateBefore = !string.IsNullOrEmpty(operationDataContext.GetCustomData()) ? Models.VerifierState.DeserializeState(operationDataContext.GetCustomData()) : null;
            PluginLog.FinishMethod(Log, $"stateBefore is:", stateBefore);
            return stateBefore;
        }

        #endregion

        #endregion

        #region PrintText

        /// <summary>
        /// Turns the task's markup into plain lines and prints them, then returns register data.
        /// Any exception, including a result-handler failure, is logged and rethrown as
        /// DeviceException with the same message.
        /// </summary>
        public CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager)
        {
            PluginLog.StartMethod(Log, "task.Document is", task.Document.Markup);

            CheckDeviceReady();

            try
            {
                var textLines = GetTextLines(task.Document.Markup);

                var lines = GetLines(textLines);

                novitus.PrintText(lines);

                Helps.ResultHandler.PrintTextResult(viewManager, novitus);
            }
            catch (Exception e)
            {
                PluginLog.DebugError(Log, "ERROR", e);
                throw new DeviceException(e.Message);
            }

            PluginLog.FinishMethod(Log);
            return GetCashRegisterData();
        }

        private List<Lines> GetLines(List<string> textL)
        {
            var lines = new List<Lines>();

            for (int i = 0; i < textL.Count; i++)
            {
                lines.Add(new Lines()
                {
                    Text = textL[i]
                });
            }

            // Tags are stripped only after the line list is built, so recognised control lines
            // have already been filtered out by GetTextLines.
            lines = RemoveHTMLTags(lines).ToList();

            return lines;
        }

        /// <summary>
        /// Разделение содержимого тега <Doc/> на печатные строки
        /// </summary>
        private List<string> GetTextLines(XElement markup)
        {
            // Splits the XElement's string form, so each element placed on its own line there
            // becomes one entry. CRLF is listed first so it counts as one break and not two.
            string[] stringSplit = markup.ToString().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            var textLinesList = new List<string>();

            // Проходимся по строчкам и выделяем служебные теги, такие как cut, feed ,barcode и т.д.
            foreach (string line in stringSplit)
            {
                // IsSkip returns true for lines to keep, so lines that match a skip pattern are
                // dropped without further checks.
                if (IsSkip(line))
                {
                    // Стандартный шрифт
                    string pattern = $"^<f0/>(?<Line>.*)$";
                    // Font tags must be the very first characters of the line, and the rest is
                    // kept with the tag removed; e.g. '<f0/>TOTAL 12.00' becomes 'TOTAL 12.00'.
                    Match f0 = Regex.Match(line, pattern);
                    if (f0.Success)
                    {
                        PluginLog.DebugInfo(Log, "Print f0 line: [" + f0.Groups["Line"].Value + "]");
                        textLinesList.Add(f0.Groups["Line"].Value);
                        continue;
                    }

                    // Шрифт жирный
                    pattern = $"^<f1/>(?<Line>.*)$";
                    Match f1 = Regex.Match(line, pattern);
                    if (f1.Success)
                    {
                        // An OPENCD marker in a bold line is only logged; the line is not printed
                        // and no drawer command is sent.
                        if (f1.Groups["Line"].Value.Contains("OPENCD"))
                        {
                            PluginLog.DebugInfo(Log, "Open drawer (Emulation).");
                        }
                        else
                        {
                            PluginLog.DebugInfo(Log, "Print f1 line: [" + f1.Groups["Line"].Value + "]");
                            textLinesList.Add(f1.Groups["Line"].Value);
                        }
                        continue;
                    }

                    // Шрифт широкий
                    pattern = $"^<f2/>(?<Line>.*)$";
                    Match f2 = Regex.Match(line, pattern);
                    if (f2.Success)
                    {
                        PluginLog.DebugInfo(Log, "Print f2 line: [" + f2.Groups["Line"].Value + "]");
                        textLinesList.Add(f2.Groups["Line"].Value);
                        continue;
                    }

                    // Штрих-код (EAN13)
                    pattern = $"^\\s*<barcode>(?<Data>.*)</barcode>$";
                    // Barcode, QR code, pulse and pagecut lines are recognised and logged, but
                    // they produce no printed output.
                    Match barcode = Regex.Match(line, pattern);
                    if (barcode.Success)
                    {
                        string barcodeData = barcode.Groups["Data"].Value;
                        Log.InfoFormat("Barcode data: [" + barcodeData + "]", false);
                        continue;
                    }

                    // QR-код
                    pattern = $"^\\s*<qrcode size=\"(?<Size>.*)\">(?<Data>.*)</qrcode>$";
                    Match qrcode = Regex.Match(line, pattern);
                    if (qrcode.Success)
                    {
                        var qrcodeData = qrcode.Groups["Data"].Value;
                        PluginLog.DebugInfo(Log, "QR code data: [" + qrcodeData + "]");

                        // The &amp; decoding affects only the logged value.
                        var qrcodeDataN = qrcodeData.Replace("&amp;", "&");
                        PluginLog.DebugInfo(Log, "QR code N data: [" + qrcodeDataN + "]");

                        continue;
                    }

                    // QR-код
                    pattern = $"^\\s*<qrcode>(?<Data>.*)</qrcode>$";
                    qrcode = Regex.Match(line, pattern);
                    if (qrcode.Success)
                    {
                        var qrcodeData = qrcode.Groups["Data"].Value;
                        PluginLog.DebugInfo(Log, "QR code data: [" + qrcodeData + "]");

                        var qrcodeDataN = qrcodeData.Replace("&amp;", "&");
                        PluginLog.DebugInfo(Log, "QR code N data: [" + qrcodeDataN + "]");

                        continue;
                    }


                    // Открыть денежный ящик
                    pattern = $"^<pulse";
                    Match open = Regex.Match(line, pattern);
                    if (open.Success)
                    {
                        PluginLog.DebugInfo(Log, "Open drawer.");
                        continue;
                    }

                    // Разрезать чек (Отрезать чек)
                    pattern = $"^\\s*<pagecut";
                    Match cut = Regex.Match(line, pattern);
                    if (cut.Success)
                    {
                        PluginLog.DebugInfo(Log, "Cut paper.");
                        continue;
                    }

                    // Any other kept line is printed; its markup is stripped later in GetLines.
                    PluginLog.DebugInfo(Log, "PrintText :: Add: [" + line + "] for Print");
                    textLinesList.Add(line);
                }
            }

            return textLinesList;
        }

        /// <summary>
        /// Пропуск тех.тегов, таких как barcode, cash, pulse и т.д.
        /// </summary>
        private bool IsSkip(string line)
        {
            bool skip = false;

            // Every pattern is tried even after a match, so a line that matches several patterns
            // is logged once per match.
            foreach (var skipPattern in _skipPatterns)
            {
                Match matchSkip = Regex.Match(line, skipPattern);
                if (matchSkip.Success)
                {
                    skip = true;
                    PluginLog.DebugInfo(Log, "Skip line: [" + line + "]");
                }
            }
            return !skip;
        }

        /// <summary>
        /// Удаление HTML тегов
        /// </summary>
        private IEnumerable<Lines> RemoveHTMLTags(IEnumerable<Lines> list)
        {
            // Removes everything from '<' to the next '>'; e.g. '<b>Hi</b>' becomes 'Hi', while a
            // lone '<' with no closing '>' stays. The Select is lazy, so the log receives the
            // query, and GetLines turns it into a list.
            Regex regexHtmlTags = new Regex("<[^>]+>");

            var newLines = list.Select(line => new Lines
            {
                Text = regexHtmlTags.Replace(line.Text, "")
            });

            PluginLog.FinishMethod(Log, "newLines is", newLines);
            return newLines;
        }

        #endregion

        #region PrintRefund

        /// <summary>
        /// Refunds are not fiscalised here. A non-fiscal text printout lists the original order,
        /// and DoCheque then returns an empty result.
        /// </summary>
        private void PrintRefund(ChequeTask chequeTask, IOperationDataContext operationDataContext)
        {
            Log.InfoFormat("PrintRefund :: started. " + new string('=', 30));

            // DoCheque calls this only for refunds, so on that path the guard never throws.
            ValidateRefund(chequeTask);

            var (orderResultSum, orderNumber, orderTime, products) = GetOrderData(chequeTask);
            Log.InfoFormat($"OrderId to refund is {chequeTask.OrderNumber}");

            Utils.WatchTimer(() =>
            {
                PrintRefundCheque(orderResultSum, orderNumber, orderTime, products);
            });

            Log.InfoFormat("PrintRefund :: ended. " + new string('=', 30));
        }

        private static void ValidateRefund(ChequeTask chequeTask)
        {
            if (!chequeTask.IsRefund)
            {
                throw new DeviceException("Current functionality not supported or not implemented");
            }
        }

        /// <summary>
        /// The tuple holds the paid sum, order number, open time and product name/price pairs. A
        /// GUID in the text-before-cheque markup selects that past order; otherwise the task's
        /// order id is looked up as a past order. Only if that lookup throws are the current
        /// order's items and the task's sum, number and time used.
        /// </summary>
        private static Tuple<decimal, int, DateTime, IEnumerable<Tuple<string, decimal>>> GetOrderData(ChequeTask chequeTask)
        {
            Tuple<decimal, int, DateTime, IEnumerable<Tuple<string, decimal>>> result = null;
            PastOrder pastOrder = null;
            if (Guid.TryParse(chequeTask.TextBeforeCheque?.Markup?.Value, out Guid pastOrderId))
            {
                pastOrder = PluginContext.Operations.GetPastOrder(pastOrderId);

                // A parsed GUID with no past order, or a null result from the non-throwing lookup
                // below, leaves result null and ends in the exception near the end.
                if (pastOrder != null)
                {
                    return GetOrderParams(pastOrder);
                }
            }
            else
            {
                try
                {
                    pastOrder = PluginContext.Operations.GetPastOrder(chequeTask.OrderId);
                    if (pastOrder != null)
                    {
                        return GetOrderParams(pastOrder);
                    }
                }
                catch (Exception)
                {
                    // Uses each item's ResultSum, while GetOrderParams uses the product's own
                    // price; items that are not IOrderProductItem make Cast throw.
                    var items = PluginContext.Operations
                        .TryGetOrderById(chequeTask.OrderId)
                        .Items
                        .Cast<IOrderProductItem>()
                        .Select(x => new Tuple<string, decimal>(x.Product.Name, x.ResultSum));

                    result = new Tuple<decimal, int, DateTime, IEnumerable<Tuple<string, decimal>>>(chequeTask.ResultSum, chequeTask.OrderNumber, chequeTask.OpenTime, items);

                }
            }

            if (result == null)
            {
                throw new Exception("PrintRefund ERROR :: Cannot get order to refund");
            }

            return result;
        }

        /// <summary>
        /// The paid sum is the total of the past order's payments, or 0 when there are none; each
        /// product is listed at Product.Price.
        /// </summary>
        private static Tuple<decimal, int, DateTime, IEnumerable<Tuple<string, decimal>>> GetOrderParams(PastOrder pastOrder)
        {
            return new Tuple<decimal, int, DateTime, IEnumerable<Tuple<string, decimal>>>(
                        pastOrder.Payments?.Sum((x => x.Sum)) ?? decimal.Zero,
                        pastOrder.Number,
                        pastOrder.OpenTime,
                        pastOrder.Items.Select(x => new Tuple<string, decimal>(x.Product.Name, x.Product.Price)));
        }

        private void PrintRefundCheque(decimal paymentsSum, int orderNumber, DateTime openTime, IEnumerable<Tuple<string, decimal>> products)
        {
            var result = novitus.GetDeviceDLE2();

            if (result != null)
            {
                if (result.XmlDLE2Data.Waiting_user_action == "yes")
                {
                    throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                }
            }

            // Width is the larger of Font0Width and 40: Font0Width 32 gives 40, 48 gives 48, and
            // an unset value gives 40.
            var maxUnitNameLength = (int)Math.Max(_pluginCashRegister.GetDefaultDeviceSettings()?.Font0Width?.Value ?? MaxUnitName, MaxUnitName);

            var host = PluginContext.Operations.GetHostRestaurant();

            var lines = new List<Lines>();

            try
            {
                lines.Add(new Lines { Text = new String('*', maxUnitNameLength) });

                // The legal name is centred and normalised to the width; the tax id is printed
                // as-is. Either one is left out when empty.
                if (!string.IsNullOrEmpty(host.LegalName))
                    lines.Add(new Lines { Center = "yes", Text = Utils.NormalizeString(host.LegalName, maxUnitNameLength) });

                if (!string.IsNullOrEmpty(host.TaxId))
                    lines.Add(new Lines { Center = "yes", Text = host.TaxId });

                lines.Add(new Lines { Text = new String('*', maxUnitNameLength) });
                lines.Add(new Lines { Text = $"ZWROT DO PARAGONU nr: {orderNumber}" });
                lines.Add(new Lines { Text = $"Z dnia: {openTime:yyyy-MM-dd HH:mm}" });
                foreach (var product in products)
                {
                    lines.Add(new Lines { Text = $"{Utils.NormalizeString(product.Item1, maxUnitNameLength)}   {product.Item2}" });
                }
                lines.Add(new Lines { Text = new String('-', maxUnitNameLength) });
                // The amount is the paid sum from GetOrderData, printed bold with the default
                // decimal formatting.
                lines.Add(new Lines { Bold = "yes", Text = $"DO ZAPLATY:   {paymentsSum}" });
                lines.Add(new Lines { Text = new String('-', maxUnitNameLength) });

                novitus.PrintText(lines);

                // Lines are logged only after PrintText has returned.
                foreach (var line in lines)
                {
                    Log.InfoFormat("PrintText :: " + line.Text);
                }
            }
            catch (DeviceException ex)
            {
                // Only DeviceException is logged here; other exceptions pass through without
                // logging.
                PluginContext.Log.Error("PrintRefund error", ex);
                throw;
            }
        }

        #endregion

        #region RemoveDevice

        /// <summary>
        /// Only logs; the worker is neither stopped nor disposed here.
        /// </summary>
        public void RemoveDevice()
        {
            PluginLog.StartMethod(_log, $"DeviceName {DeviceName}, DeviceId {DeviceId}");
            PluginLog.FinishMethod(_log);
        }

        #endregion

        #region Setup

        /// <summary>
        ///     Сохранение параметров плагина в БД
        /// </summary>
        public void Setup(DeviceSettings newSettings)
        {
            PluginLog.StartMethod(PluginContext.Log);

            // Settings are stored first, so the timeout below reads the new value.
            _pluginCashRegister.Update(newSettings);

            var restart = _novitusConnectionManager.RestartRequired();

            // A static timeout shared by all workers, defaulting to 4000 when unset; it is applied
            // even when no restart happens.
            NovitusWorker.comPortTimeout = (int)(_pluginCashRegister.NovitusCommandTimeout.Value ?? 4000);

            if (restart)
            {
                // Stop then Start reopens the port with the new settings. A failing Start throws
                // out of Setup after the settings have already been saved.
                Stop();
                Start();
            }

            PluginLog.FinishMethod(PluginContext.Log, "settings", _pluginCashRegister);
        }

        #endregion

        #region Start

        public void Start()
        {
            PluginLog.DebugInfo(PluginContext.Log, "Start :: started.");

            // On success the state moves from Starting to WorkingNormal; any failure ends in
            // FailDetected.
            this.state = Front.Api.Data.Device.State.Starting;
            try
            {
                novitus = _novitusConnectionManager.GetNovitusWorker();

                NovitusWorker.comPortTimeout = (int)(_pluginCashRegister.NovitusCommandTimeout.Value ?? 4000);

                var openComPort = novitus.Start();
                // The plain Exception thrown here is caught by the general handler below. The
                // state therefore ends as FailDetected, not Disabled, and Stop runs.
                if (!openComPort)
                {
                    PluginLog.DebugError(PluginContext.Log, $"Start :: Device: '{DeviceName} ({DeviceId})' wasn't started");
                    this.state = Front.Api.Data.Device.State.Disabled;
                    throw new Exception(PluginResources.DeviceNotReady);
                }

                novitus.SetSilentMode();

                var getDeviceResult = novitus.GetDeviceDLE2();

                if (getDeviceResult != null)
                {
                    // A waiting printer aborts the start through the DeviceException handler.
                    if (getDeviceResult.XmlDLE2Data.Waiting_user_action == "yes")
                    {
                        throw new DeviceException(PluginResources.WaitForUserAction ?? "");
                    }
                }

                // These replies are only logged. The PTU lines use Single, so a missing or
                // repeated rate letter, or a null checkout reply, fails the start through the
                // general handler.
                var resVersion = novitus.GetVersion();
                var resDeviceInfo = novitus.GetDeviceInfo();
                var resCheckout = novitus.GetCheckout();
                var resDLE2 = novitus.GetDeviceDLE2();
                var resError = novitus.GetLastError();



                if (resVersion != null)
                {
                    Log.InfoFormat("Connected Device Version: " + resVersion.Info.VVersion);

                    if (resDeviceInfo != null)
                    {
                        Log.InfoFormat("Connected Device SystemVersion: " + resDeviceInfo.XmlDeviceInfoData.FiscalSize);
                        Log.InfoFormat("Connecter Device Uniqueno: " + resCheckout.XmlCheckoutData._uniqueno);
                        decimal PTU_A = resCheckout.XmlCheckoutData._ptuData.Single(x => x._ptuName == "A")._ptuValue;
                        decimal PTU_B = resCheckout.XmlCheckoutData._ptuData.Single(x => x._ptuName == "B")._ptuValue;
                        decimal PTU_C = resCheckout.XmlCheckoutData._ptuData.Single(x => x._ptuName == "C")._ptuValue;
                        decimal PTU_D = resCheckout.XmlCheckoutData._ptuData.Single(x => x._ptuName == "D")._ptuValue;
                        decimal PTU_E = resCheckout.XmlCheckoutData._ptuData.Single(x => x._ptuName == "E")._ptuValue;
                        Log.InfoFormat(string.Format("Connecter Device PTU_A: {0}", PTU_A));
                        Log.InfoFormat(string.Format("Connecter Device PTU_B: {0}", PTU_B));
                        Log.InfoFormat(string.Format("Connecter Device PTU_C: {0}", PTU_C));
                        Log.InfoFormat(string.Format("Connecter Device PTU_D: {0}", PTU_D));
                        Log.InfoFormat(string.Format("Connecter Device PTU_E: {0}", PTU_E));
                    }
                }

                this.state = Front.Api.Data.Device.State.WorkingNormal;

                PluginLog.DebugError(PluginContext.Log, $"Start :: Device: '{DeviceName} ({DeviceId})' was started");
                PluginLog.FinishMethod(PluginContext.Log);
            }
            catch (DeviceException e)
            {
                PluginContext.Log.Error($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})' was stopped, because printer couldn't be open.");
                PluginContext.Log.Error(e.Message ?? "");
                this.state = Front.Api.Data.Device.State.FailDetected;
                Stop();
                // Both failures reach the caller as DeviceNotReady; the original message is only
                // logged.
                throw new Exception(PluginResources.DeviceNotReady);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})' internal error.");
                PluginContext.Log.Error(ex.Message ?? "");
                this.state = Front.Api.Data.Device.State.FailDetected;
                Stop();
                throw new Exception(PluginResources.DeviceNotReady);
            }
        }

        #endregion

        #region Stop

        /// <summary>
        /// Stops and disposes the worker inside WatchTimer, and does nothing when there is no
        /// worker. On any exception the worker is dropped, the state becomes FailDetected and Stop
        /// is called again. That second call finds null and returns, so the recursion ends after
        /// one level.
        /// </summary>
        public void Stop()
        {
            Utils.WatchTimer(() =>
            {
                try
                {
                    if (novitus != null)
                    {
                        novitus.Stop();
                        novitus.Dispose();

                        PluginContext.Log.InfoFormat($"Stop :: Device: '{DeviceName} ({DeviceId})' was stopped");
                        // The state returns to Disabled only after a clean stop.
                        this.state = Front.Api.Data.Device.State.Disabled;
                    }
                }
                catch (DeviceException e)
                {
                    PluginContext.Log.Error($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})' was stopped, because printer couldn't be open.");
                    PluginContext.Log.Error(e.Message ?? "");
                    this.state = Front.Api.Data.Device.State.FailDetected;
                    novitus = null;
                    Stop();
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})' internal error.");
                    PluginContext.Log.Error(ex.Message ?? "");
                    this.state = Front.Api.Data.Device.State.FailDetected;
                    novitus = null;
                    Stop();
                }
            });
        }

        #endregion

        #region Log

        /// <summary>
        /// Static shortcut to the plugin context log, which most methods here use, the static ones
        /// included.
        /// </summary>
        private static ILog Log => PluginContext.Log;

        #endregion
    }

    #endregion Methods
}
