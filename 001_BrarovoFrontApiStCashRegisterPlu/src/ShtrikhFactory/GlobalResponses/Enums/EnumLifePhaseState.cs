/*
 * Lifecycle stages reported in IFnStatusResponse.LifePhaseState. They are bit flags, so one byte
 * can combine several stages.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    [Flags]
    public enum EnumLifePhaseState : byte
    {
        None = 0x00,
        FnConfigured = 0x01,
        FiscalModeOpened = 0x02,
        FiscalModeClosed = 0x04,
        FiscalDataTransferCompleted = 0x08
    }
}
