namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory
{
    /// <summary>
    /// Each member carries its wire opcode in CommandCode; two-byte codes starting with 0xFF are
    /// extended commands, so the attribute holds an array, not a single byte.
    /// </summary>
    enum EnumGlobalCommand
    {
        [CommandCode(new byte[] { 0xFC })] GetDeviceType, // Побайтное чтение данных настроек
        [CommandCode(new byte[] { 0x10 })] GetShortEcrStatus, // Запрос краткого состояния ККМ
        [CommandCode(new byte[] { 0x11 })] FullEcrStatus, // Запрос полного состояния ККМ
        [CommandCode(new byte[] { 0xB0 })] ContinuePrint, // Продолжить печать
        [CommandCode(new byte[] { 0x13 })] Beep, // Гудок
        [CommandCode(new byte[] { 0x1F })] ReadTable, // Чтение данных таблицы
        [CommandCode(new byte[] { 0x1A })] GetMoneyRegister, // Запрос денежного регистра
        [CommandCode(new byte[] { 0x25 })] CutPaper, // Отрезка документа
        [CommandCode(new byte[] { 0x26 })] GetFontParameters, // Запрос параметров шрифта
        [CommandCode(new byte[] { 0x53 })] EndDocument, // Закончить док-нт
        [CommandCode(new byte[] { 0xDD })] LoadQrCode, // Загрузить графические данные QR-кода
        [CommandCode(new byte[] { 0xDE })] PrintQrCode, // Печатать QR-код
        [CommandCode(new byte[] { 0x29 })] PaperScroll, // Протяжка бумаги
        [CommandCode(new byte[] { 0x2F })] PrintBySpecificFont, // Печать строки указанным шрифтом
        [CommandCode(new byte[] { 0xC2 })] PrintEan13, // Печать штрих-кода EAN-13
        [CommandCode(new byte[] { 0x1E })] WriteTable, // Запись данных таблицы
        [CommandCode(new byte[] { 0x48 })] EndNonFiscalDocument, // Закончить нефискальный типографский документ
        [CommandCode(new byte[] { 0x40 })] PrintReportWithoutCleaning, // Печатать отчет без гашения
        [CommandCode(new byte[] { 0x41 })] PrintReportWithCleaning, // Печатать отчет с гашением
        [CommandCode(new byte[] { 0x21 })] SetTime, // Запись времени
        [CommandCode(new byte[] { 0x22 })] SetDate, // Запись даты
        [CommandCode(new byte[] { 0x23 })] ConfirmDate, // Подтвердить дату
        [CommandCode(new byte[] { 0x50 })] CashIncome, // Внесение
        [CommandCode(new byte[] { 0x51 })] CashOutcome, // Выплата
        [CommandCode(new byte[] { 0x88 })] CancelCheque, // Аннулирование чека
        [CommandCode(new byte[] { 0x8D })] OpenCheque, // Открытие чека
        /// <summary>
        /// OperationV2 shares the 0xFF prefix with other extended commands; only the second byte
        /// tells them apart.
        /// </summary>
        [CommandCode(new byte[] { 0xFF, 0x46 })] OperationV2, // Открыть операцию V2
        [CommandCode(new byte[] { 0xFF, 0x4D })] AddTlv, // Добавить TLV
        [CommandCode(new byte[] { 0x28 })] OpenDrawer, // Открыть денежный ящик
        [CommandCode(new byte[] { 0x6B })] ErrorDescription, // Описание ошибки по ее коду
        [CommandCode(new byte[] { 0xE0 })] OpenSession, // Открыть смену
        [CommandCode(new byte[] { 0x8C })] PrintCopy, // Печать копии чека
        /// <summary>
        /// Current-shift parameters are read from the fiscal storage, which is why this is an
        /// extended 0xFF command.
        /// </summary>
        [CommandCode(new byte[] { 0xFF, 0x40 })] FnGetCurrentSessionParams, // Чтение параметров текущей смены
        [CommandCode(new byte[] { 0xFF, 0x67 })] AddMarkingCode, // 1103 Добавить код маркировки
        [CommandCode(new byte[] { 0xFF, 0x61 })] CheckMarkingCode, // 1097 Проверить код маркировки
        [CommandCode(new byte[] { 0xFF, 0x69 })] AcceptMarkingCode, // 1129 Принять код маркировки
        /// <summary>
        /// CorrectionV2 uses the same code 0xFF 0x4A as FNCloseCorrectionV2 in the R2 command set.
        /// </summary>
        [CommandCode(new byte[] { 0xFF, 0x4A })] CorrectionV2, // Печать чека коррекции V2
		
		/// <summary>
		/// Free-format TLV has its own opcode, separate from AddTlv.
		/// </summary>
		[CommandCode(new byte[] { 0xFF, 0x0C })] AddFreeTlv, // Добавить TLV свободного формата
        [CommandCode(new byte[] { 0xF7 })] GetExtRequest, // Кэширование ответа на запрос на ОФД
        [CommandCode(new byte[] { 0xFF, 0x01 })] GetFnStatus, // Запрос состояния ФН
        [CommandCode(new byte[] { 0xFF, 0x08 })] FnCancelDocument, // Аварийная отмена ранее начатого документа
        /// <summary>
        /// FnBeginCorrectionCheque (0xFF 0x35) opens the correction document before this command
        /// forms it.
        /// </summary>
        [CommandCode(new byte[] { 0xFF, 0x36 })] FnFormCorrectionCheque, // Печать чека коррекции
        [CommandCode(new byte[] { 0xFF, 0x35 })] FnBeginCorrectionCheque, // Начать формирование чека коррекции
    }
}
