/*
 * Read-only view of the reply returned by IShtrihPrinter.GetFnStatus: lifecycle phase, open
 * document, data state, shift state, warnings, a timestamp, FnNumber and the last document number.
 * WarningFlags is exposed as a raw byte rather than as EnumWarningFlags.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    interface IFnStatusResponse
    { 
        Byte ErrorCode { get; }
        Enums.EnumLifePhaseState LifePhaseState { get; }
        Enums.EnumCurrentDocument CurrentDocument { get; }
        Enums.EnumDocumentDataState DocumentDataState { get; }
        Enums.EnumShiftState EnumShiftState { get; }
        Byte WarningFlags { get; }
        DateTime DateTime { get; }
        String FnNumber { get; }
        UInt32 LastFdNumber { get; }
    }
}
