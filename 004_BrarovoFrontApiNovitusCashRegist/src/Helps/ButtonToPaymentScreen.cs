/*
 * Adds a toggle button to the payment screen that attaches a NIP to the current order.
 * RegisterNipButton must run first: it stores the button id the host returns, and SetEnabled and
 * SetDisabled do nothing while that id is Guid.Empty. Each press goes to ProcessNipButtonCallback.
 * If the button is pressed, it clears the order's NIP and unpresses the button. Otherwise it asks
 * for a NIP, checks it through INipManager, presses the button and stores the NIP. The _isPressed
 * flag is one value shared by every order, not kept per order.
 */
using System;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    internal class ButtonToPaymentScreen : IDisposable, IButtonToPaymentScreen
    {
        #region Некоторые константы, относящиеся к инициализации кнопки НИП
        /// <summary>
        /// Passed to AddButtonToPaymentScreen, so the button starts unpressed and clickable.
        /// </summary>
        private const bool _defaultIsChecked = false;
        private const bool _defaultIsEnabled = true;
        #endregion

        #region Поля и свойства
        /// <summary>
        /// Guid.Empty until RegisterNipButton runs and again after Dispose; the state setters use
        /// it as their "not registered" guard.
        /// </summary>
        private Guid ButtonId { get; set; }
        private readonly INipManager _nIPManager;
        private readonly ILog _log = PluginContext.Log;
        
		
		/// <summary>
		/// Path geometry handed to the host as the button icon.
		/// </summary>
		private string _iconGeometry =                 "M78 120 L78 70 L90 70 L110 105 L110 70 L122 70 L122 120 L110 120 L90 85 L90 120 Z\r\n" +
                "\r\n" +
                "M132 120 L132 70 L142 70 L142 120 Z\r\n" +
                "\r\n" +
                "M160 120 L160 70 L185 70 Q200 70 200 85 Q200 100 185 100 L172 100 L172 120 Z\r\n" +
                "M172 88 L184 88 Q190 88 190 85 Q190 82 184 82 L172 82 Z";
        
        
        /// <summary>
        /// Mirrors the checked state last sent to the host and decides which branch the callback
        /// takes on the next press.
        /// </summary>
        private bool _isPressed;
        #endregion


        public ButtonToPaymentScreen(INipManager nIPManager)
        {
            _log.StartMethod();
            _nIPManager = nIPManager;
            _log.FinishMethod("SubscribeToDisableButton");
        }

        #region Публичная часть



        /// <summary>
        /// Метод позволяющий зарегистрировать кнопку НИП на экране проведения платежей.
        /// </summary>
        /// <returns> Возвращается объект IDisposable, который отвечает за кнопку</returns>

        public IDisposable RegisterNipButton()
        {
            _log.StartMethod();

            // The host calls back with a tuple of order, operation service and view manager, which
            // is unpacked into the three callback arguments.
            var result = PluginContext.Operations
                    .AddButtonToPaymentScreen(
                     PluginResources.NIPDocument,
                     _defaultIsChecked,
                     _defaultIsEnabled,
                     x => ProcessNipButtonCallback(
                           x.Item1, 
                           x.Item2, 
                           x.Item3),
                     _iconGeometry);

            // Item1 is the id needed for later UpdatePaymentScreenButtonState calls; Item2 removes
            // the button when disposed and is left to the caller.
            var id = result.Item1;
            var disposable = result.Item2;

            ButtonId = id;

            _log.FinishMethod();

            return disposable;
        }

        /// <summary>
        /// Метод позволяющий сделать кнопку не активной.
        /// </summary>
        /// <param name="os">IOperation для изменения состояния кнопки</param>

        public void SetDisabled(IOperationService os)
        {
            _log.StartMethod();
            if (ButtonId == Guid.Empty)
            {
                _log.FinishMethod("ButtonId == Guid.Empty");
                return;
            }

            _isPressed = false;
            // The second argument stays null and only the checked state is changed, to unpressed.
            os.UpdatePaymentScreenButtonState(ButtonId, null, _isPressed);

            _log.FinishMethod();
        }

        /// <summary>
        /// Метод позволяющий сделать кнопку активной.
        /// </summary>
        /// <param name="os">IOperation для изменения состояния кнопки</param>
        public void SetEnabled(IOperationService os)
        {
            _log.StartMethod();

            if (ButtonId == Guid.Empty)
            {
                _log.FinishMethod("ButtonId == Guid.Empty");
                return;
            }

            _isPressed = true;

            os.UpdatePaymentScreenButtonState(ButtonId, null, _isPressed);

            _log.FinishMethod();
        }

        #endregion

        #region Приватная часть

        /// <summary>
        /// Callback для кнопки НИП.
        /// </summary>

        private void ProcessNipButtonCallback(IOrder order, IOperationService os, IViewManager vm)
        {
            _log.StartMethod();

            // A press while the button is already pressed removes the stored NIP for this order
            // and unpresses the button; no dialog is shown.
            if (_isPressed)
            {
                _nIPManager.CleanNip(order.Id);
                SetDisabled(os);
                _log.FinishMethod();
                return;
            }

            // Opens an empty keyboard dialog with no length limit (int.MaxValue) for the cashier
            // to type the NIP.
            var nipIdDialogResult = vm.ShowExtendedKeyboardDialog(
                PluginResources.EnterNIP, 
                string.Empty, 
                true, 
                int.MaxValue, 
                false, 
                false, 
                false,
                true, 
                null, 
                null);

            // A null result passes the cast and is treated below as a cancel; a result of any
            // other dialog type makes the cast throw.
            var dialogNipResult = (StringInputDialogResult) nipIdDialogResult;



            if (dialogNipResult is null)
            {
                _log.FinishMethod("Client enter cancel.");
                return;
            }

            _log.DebugInfo("nip is", dialogNipResult.Result);

            // On an invalid NIP the error text from the manager is shown, the button stays
            // unpressed and nothing is stored.
            if (!_nIPManager.IsNipValid(dialogNipResult.Result, out var error))
            {
                vm.ShowErrorPopup(error);

                _log.FinishMethod("IsNipValid false.");
                return;
            }

            SetEnabled(os);

            // SetNip validates again and would throw on an invalid value, but the check above has
            // already passed.
            _nIPManager.SetNip(order.Id, dialogNipResult.Result);
            _log.FinishMethod();
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Процесс очистки
        /// </summary>
        public void Dispose()
        {
            _log.StartMethod();
            // Only the id is cleared, so later SetEnabled or SetDisabled calls return early; the
            // host button itself is not removed here.
            ButtonId = Guid.Empty;
            _log.FinishMethod();
        }

        #endregion
    }
}
