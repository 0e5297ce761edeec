/*
 * Checks the device state after each fiscal printer command and turns any reported error into an
 * exception. Most methods go through CheckForDeviceError, which reads the ENQ status. If the last
 * command failed, it fetches the error code, looks up its meaning in NovitusErr.OperationErrors
 * and throws PaymentActionFailedException. Otherwise it reports whether a transaction is open.
 * PrintTextResult and CheckDoPayInOutResult fall back to the DLE2 status when ENQ returns null, to
 * detect a printer that is waiting for user action or still printing.
 */
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.Exceptions;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML;
    using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;
    using Brarovo.Front.Api.UI;

    internal static class ResultHandler
    {
        private static ILog Log => PluginContext.Log;

        public static void ChequeAlreadyOpen(NovitusWorker novitus)
        {
            Log.StartMethod();
            // A transaction still open from an earlier attempt is cancelled, so that a new cheque
            // can start.
            if (novitus.GetDeviceENQ().ENQ.InTransaction == "yes")
            {
                PluginContext.Log.DebugInfo("DoCheque :: Cheque Already Open. Close Cheque before Start.");
                novitus.CancelReceipt();
            }

            Log.FinishMethod();
        }

        public static bool CheckForDeviceError(NovitusWorker novitus, string operationName, string errorMessage)
        {
            Log.StartMethod();
            var result = novitus.GetDeviceENQ();
            if (result.ENQ.LastCommandError == "yes")
            {
                var lastErr = novitus.GetLastError();

                // The code is parsed strictly, and a numeric code missing from the lookup table
                // falls back to the generic unknown-error text.
                int lastErrorValue = int.Parse(lastErr.LastError.ResValue);

                string meaning = NovitusErr.OperationErrors.TryGetValue(lastErrorValue, out meaning) ? meaning : PluginResources.UnknownError;

                string message = operationName + " Error: " + lastErr.LastError.ResValue + " : " + meaning + " : errorMessage: " + errorMessage;

                Log.DebugError($"CheckForDeviceError :: {message}");
                throw new Brarovo.Front.Api.Exceptions.PaymentActionFailedException(message);
            }

            // With no error, the return value tells callers whether the device reports an open
            // transaction. OpenChequeResult passes it on, and the other wrappers ignore it.
            var inTransaction = result.ENQ.InTransaction == "yes";

            Log.FinishMethod("result.ENQ.InTransaction == \"yes\"",
                inTransaction);

            return inTransaction;
        }

        public static bool OpenChequeResult(NovitusWorker novitus)
        {
            return CheckForDeviceError(novitus, "Open Cheque", "Open Cheque Error");
        }

        public static void AddItemChequeResult(
            NovitusWorker novitus,
            ChequeSale sale,
            string saleName)
        {
            // The message names a discount unless both sums are exactly zero. The amount shown is
            // DiscountSum when it is non-null, otherwise IncreaseSum. For example, DiscountSum 0
            // with IncreaseSum 5 gives "Discount 0", and a null sale also takes the discount
            // branch with an empty amount.
            CheckForDeviceError(
                novitus,
                $"AddItem {saleName}",
                sale?.DiscountSum == 0 && sale?.IncreaseSum == 0 ? $"AddItem {saleName} to Cheque Error" : $"AddItem {saleName} + Discount {(sale?.DiscountSum != null ? sale.DiscountSum : sale?.IncreaseSum)} to Cheque Error");
        }

        public static void AddPaymentChequeResult(NovitusWorker novitus, PaymentType paymentType)
        {
            CheckForDeviceError(
                novitus,
                $"AddPayment '{paymentType}'",
                $"AddPayment to '{paymentType}' Cheque Error");
        }

        public static void ClosedChequeResult(NovitusWorker novitus)
        {
            CheckForDeviceError(novitus, "Close Cheque", "Close Cheque Error");
        }

        public static void DoPayInOutResult(NovitusWorker novitus, string doPayInOut)
        {
            CheckForDeviceError(novitus, doPayInOut, "ERROR: CheckDoPayInOutResult ");
        }

        /// <summary>
        /// The filename parameter defaults to the caller's source path through CallerFilePath and
        /// serves as the operation name in logs and errors.
        /// </summary>
        public static void PrintTextResult(
            IViewManager viewManager,
            NovitusWorker novitus,
            [CallerFilePath] string filename = "")
        {
            var result = novitus.GetDeviceENQ();

            // A null ENQ result skips the error-flag check entirely, and only the DLE2 printing
            // state is examined.
            if (result == null)
            {
                // for checking printing status in process
                CheckPrinting(viewManager, novitus, filename);
                return;
            }

            CheckForDeviceError(novitus, filename, "ERROR: PrintTextResult ");
        }

        public static void CheckDoPayInOutResult(
            IViewManager viewManager,
            NovitusWorker novitus,
            [CallerFilePath] string filename = "")
        {
            var result = novitus.GetDeviceENQ();

            if (result == null)
            {
                // for checking printing status in process
                CheckPrinting(viewManager, novitus, filename);
                return;
            }

            // Pauses one second before querying the device again for the pay-in/out error state.
            Thread.Sleep(1000);
            DoPayInOutResult(novitus, filename ?? "");
        }

        /// <summary>
        /// Waits one second and then reads DLE2. A device waiting for user action shows a close
        /// popup and throws DeviceException. A device that is still printing shows an OK popup and
        /// returns. A null result, or neither flag set, does nothing.
        /// </summary>
        private static void CheckPrinting(IViewManager viewManager, NovitusWorker novitus, string filename)
        {
            Thread.Sleep(1000);
            var result = novitus.GetDeviceDLE2();
            if (result?.XmlDLE2Data.Waiting_user_action == "yes")
            {
                Log.InfoFormat($"{filename} :: Error : waiting for user action!");

                viewManager.ShowClosePopup(
                    PluginResources.WaitForUserAction,
                    PluginResources.WaitForUserAction);

                throw new DeviceException("Waiting for user action! Please check for error on printer!");
            }

            if (result?.XmlDLE2Data.Is_printing == "yes")
            {
                Log.InfoFormat($"{filename} :: In Action : is Printing");
                viewManager.ShowOkPopup("Please wait until the printing is completed", "Printing completed ?");
            }
        }
    }
}
