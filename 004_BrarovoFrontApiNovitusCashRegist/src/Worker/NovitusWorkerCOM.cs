using System;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Worker
{
    /// <summary>
    /// Класс - обертка для работы с фискальным регистратором Novitus по протоколу контроллера принтера Mike62.
    /// </summary>
    internal class NovitusWorkerCom : NovitusWorkerExtended
    {
        /// <summary>
        /// Приватный конструктор NovitusWorkerCom. Подключение через COM-порт с заданной скоростью.
        /// </summary>
        [UsedImplicitly(ImplicitUseTargetFlags.WithConstructors)]
        private NovitusWorkerCom(IPluginCashRegisterSettings novitusSettings) : base(ConnectorTypeEnum.RS232, novitusSettings.NovitusCOMPort.Value,
            (int)novitusSettings.NovitusCOMBaudRate.Value.Value)
        {
        }

        /// <summary>
        /// Проверка, изменились ли настройки воркера, для обновления воркера регистратора
        /// </summary>
        /// <returns>Всегда верно</returns>
        public override bool HasSettingsChanged()
        {
            return true;
        }

        /// <summary>
        /// Отдать рабочий NovitusWorker-объект. Каждый раз создается новый после проверки настроек подключения.
        /// </summary>
        internal static NovitusWorkerCom GetWorker(IPluginCashRegisterSettings novitusSettings)
        {
            #region Действие

            #region Параметры

            var comPort = novitusSettings.NovitusCOMPort.Value;
            // The baud rate is nullable here. The constructor casts it to int only after
            // validation.
            var comSpeed = novitusSettings.NovitusCOMBaudRate.Value;

            #endregion Параметры

            #region Лог

            // The log is written before validation, so missing settings are still recorded for the
            // connection attempt.
            PluginContext.Log.Info($"Connect to {comPort} with speed {comSpeed}");

            #endregion Лог

            #region Валидация настроек подключения

            ValidateSettings(novitusSettings);

            #endregion Валидация настроек подключения

            #region Создать новый NovitusWorker

            // Validation must run before the constructor, which reads the baud rate through
            // .Value.Value. A missing rate would fail there without the COMSettingsAreNotValid
            // message.
            return new NovitusWorkerCom(novitusSettings);

            #endregion Создать новый NovitusWorker

            #endregion Действие
        }

        #region Проверка параметров

        /// <summary>
        /// Валидация настроек плагина. При неверных настройках выбрасывается исключение.
        /// </summary>
        /// <param name="settings">Обязательные настройки подключения</param>
        protected static void ValidateSettings(IPluginCashRegisterSettings settings)
        {
            // Only a null port name or a baud rate without a value is rejected. An empty port name
            // passes this check.
            if (settings.NovitusCOMPort.Value == null || !settings.NovitusCOMBaudRate.Value.HasValue)
            {
                throw new InvalidOperationException(PluginResources.COMSettingsAreNotValid);
            }
        }

        #endregion
    }
}
