/*
 * Detects which Shtrikh-protocol fiscal register is connected and returns the matching printer
 * middleware. The constructor builds and configures a LAN or serial transport. SetPrinterType then
 * asks the device for its type, reads the model parameters with F7h, sets the shared
 * ShtrihHelper.ErrorDescriptionSupported flag, and picks R2MiddleWare or PosCenterMiddleWare from
 * the model code and, for two codes, from the device name. The transport, password, trace flag and
 * loaded Capabilities are handed to that middleware, so SetPrinterType must run before the printer
 * is used; Dispose releases the transport.
 */
using System;
using System.Collections.Generic;
using RJCP.IO.Ports;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.PosCenter;
using Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.Printers.R2Electro;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory
{
    internal sealed class ShtrihStrategy : IDisposable
    {
        private readonly ILLevel _llevel;
        private readonly int _password;

        private readonly bool _trace;
        private DeviceInfoResponse _deviceInfo;

        public byte DeviceModel { get; private set; }

        /// <summary>
        /// Модель-зависимые возможности: заполняются в <see cref="SetPrinterType"/>.
        /// </summary>
        public DeviceCapabilities Capabilities { get; private set; } = DeviceCapabilities.Unknown;

        /// <summary>
        /// An unknown connection type throws before any transport is created or configured;
        /// lrcCheck is true unless the caller turns it off.
        /// </summary>
        public ShtrihStrategy(EnumConnectionType type, string address, string speedOrPort, int password, bool trace, bool lrcCheck = true)
        {
            _trace = trace;

            _llevel = type switch
            {
                EnumConnectionType.Lan => new LLevelLan(),    // LAN/Ethernet
                EnumConnectionType.RsUsb => new LLevelRs232(),   // COM-порт
                _ => throw new Exception("Неверный тип соединения"),
            };
            _llevel.SetTrace(trace);
            _llevel.SetLrcCheck(lrcCheck);
            // address and speedOrPort are passed on unchanged as a two-element array; this class
            // does not parse them.
            _llevel.SetCommunication(new[] { address, speedOrPort });
            _password = password;
        }

        /// <summary>
        /// Any error reply makes ProcessResponse throw, so _deviceInfo is only assigned from a
        /// response whose error byte is 0.
        /// </summary>
        private void getDeviceInfoResponse()
        {
            var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.GetDeviceType, null, null, _trace));
            ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetDeviceType, _trace);
            _deviceInfo = new DeviceInfoResponse(response);
        }

        /// <summary>
        /// Every exception here is caught: an error reply, a reply shorter than 2 bytes (a negative
        /// array size), or fewer than 8 data bytes rejected by DeviceCapabilities. In each case
        /// Capabilities falls back to Unknown, IsLoaded is false, and every capability check
        /// returns false.
        /// </summary>
        private void LoadCapabilities()
        {
            try
            {
                // GetExtRequest (F7h), подкоманда 1: пакет информационных параметров об устройстве
                var response = _llevel.Execute(ShtrihHelper.CreateCommand(EnumGlobalCommand.GetExtRequest, null, new byte[] { 0x01 }, _trace));
                // ErrorDescriptionSupported still holds its earlier value at this point, so an
                // error reply may trigger a 6Bh request before the exception reaches the catch.
                ShtrihHelper.ProcessResponse(_llevel, response, EnumGlobalCommand.GetExtRequest, _trace);

                // пропускаем первые 2 байта ответа, далее данные F7h
                var data = new byte[response.Length - 2];
                Array.Copy(response, 2, data, 0, data.Length);
                Capabilities = new DeviceCapabilities(data);
                PluginContext.Log.Info($"F7h(1) :: {Capabilities}");
            }
            catch (Exception ex)
            {
                Capabilities = DeviceCapabilities.Unknown;
                PluginContext.Log.Warn($"F7h(1) :: параметры модели не прочитаны ({ex.Message}). Capability-зависимые команды отключены.");
            }
        }

        /// <summary>
        /// Maps each font number to characters per line, found by integer division of the
        /// print-area width by the character width; for example, 576 dots with 12-dot characters
        /// gives 48. Font 1 is queried first because its reply supplies TotalFonts, and if that is
        /// 1 or 0, only font 1 is returned.
        /// </summary>
        public Dictionary<int, int> GetFontsParameters(IShtrihPrinter printer)
        {
            var fontsParameters = new Dictionary<int, int>();
            var fontParametersResponse = printer.GetFontParameters(1);
            fontsParameters.Add(1, fontParametersResponse.PrintAreaDots / fontParametersResponse.CharacterWidth);
            for (byte fontNum = 2; fontNum <= fontParametersResponse.TotalFonts; fontNum++)
            {
                var fontResponse = printer.GetFontParameters(fontNum);
                fontsParameters.Add(fontNum, fontResponse.PrintAreaDots / fontResponse.CharacterWidth);
            }
            return fontsParameters;
        }

        public IShtrihPrinter SetPrinterType()
        {
            IShtrihPrinter printer = null;

            getDeviceInfoResponse();
            if (_deviceInfo is null)
                throw new Exception("Не удалось получить информацию об устройстве");

            PluginContext.Log.Info(new string('-', 30));
            PluginContext.Log.Info(_deviceInfo.ToString());
            PluginContext.Log.Info(new string('-', 30));

            DeviceModel = _deviceInfo.DeviceModel;
            // Capabilities must be loaded before the switch, because the same instance is passed
            // to every middleware constructor. The error-description flag set next is static, so
            // it affects all later ProcessResponse calls, not just this instance.
            LoadCapabilities();
            // Текстовые описания ошибок через 6Bh поддерживаются только при бите 36 ModelParameters;
            // если F7h не прочитана, описания ошибок остаются включены.
            ShtrihHelper.ErrorDescriptionSupported = !Capabilities.IsLoaded || Capabilities.SupportsErrorDescription;

            // https://shtrih-m.ru/support/file/2968/
            switch (_deviceInfo.DeviceModel)
            {
                case (int)EnumPrinterModel.ShtrihFr02R:            // ФР-02Р
                case (int)EnumPrinterModel.ShtrihFr02IIR:          // ФР-02Р (Версия II)
                case (int)EnumPrinterModel.ShtrihFrR102G:          // ФР-Р 102Г
                    printer = new R2MiddleWare(_llevel, _password, _deviceInfo.DeviceModel, _trace, Capabilities);
                    break;

                // Model code ShtrihFr02 alone does not decide the class: only the device name
                // "РР-04Ф" selects R2MiddleWare, and any other name gets PosCenterMiddleWare.
                case (int)EnumPrinterModel.ShtrihFr02:             // ФР-02
                    if (_deviceInfo.DeviceName == "РР-04Ф")        // РР-04Ф
                        printer = new R2MiddleWare(_llevel, _password, _deviceInfo.DeviceModel, _trace, Capabilities);
                    else
                        printer = new PosCenterMiddleWare(_llevel, _password, _deviceInfo.DeviceModel, _trace, Capabilities);
                    break;

                case (int)EnumPrinterModel.ShtrihFr03PosPrinter:   // ФР-03 (POS-ФР-03)
                case (int)EnumPrinterModel.ShtrihMPosPrinter:      //  М-POS
                case (int)EnumPrinterModel.ShtrihMPosPrinterVar1:  //  М-POS (POS-М-03) исп.09 (с локальным модулем связи типа "Комбо-M")
                case (int)EnumPrinterModel.ShtrihFr500:            //  ФР-500
                case (int)EnumPrinterModel.ShtrihFr30pos:          //  ФР-30 POS
                case (int)EnumPrinterModel.ShtrihFrKPosPrinter:    //  ФР-К
                case (int)EnumPrinterModel.ShtrihFrKPos2Printer:   //	ФР-К (Версия II)
                case (int)EnumPrinterModel.ShtrihMPos02:           //	М-POS-02
                case (int)EnumPrinterModel.ShtrihMPos02Version12:  //  М-POS-02
                case (int)EnumPrinterModel.ShtrikhFR5:             // ЧМП
                    printer = new PosCenterMiddleWare(_llevel, _password, _deviceInfo.DeviceModel, _trace, Capabilities);
                    break;

                // Same rule as for ShtrihFr02, with the device name "PAYONLINE-01-ФА" selecting
                // R2MiddleWare.
                case (int)EnumPrinterModel.ShtrihFrexVersion01:    //  ПАЙ-ОНЛАЙН + ФР-02
                    if (_deviceInfo.DeviceName == "PAYONLINE-01-ФА")
                        printer = new R2MiddleWare(_llevel, _password, _deviceInfo.DeviceModel, _trace, Capabilities);
                    else
                        printer = new PosCenterMiddleWare(_llevel, _password, _deviceInfo.DeviceModel, _trace, Capabilities);
                    break;
                // Any model code not listed throws, so no printer is returned for it.
                default:
                    throw new Exception("Для данного принтера ещё нет модуля.");
            }

            return printer;
        }

        public void Dispose()
        {
            _llevel?.Dispose();
        }
    }
}
