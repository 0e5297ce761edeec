/*
 * Key-update state reached through IShortEcrStatusResponse.KeyUpdateStatus, with a count of
 * updated keys.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    interface IKeyUpdateStatus
    {
        Boolean RequiresUpdate { get; }
        Boolean RequiresUrgentUpdate { get; }
        Byte UpdatedKeysCount { get; }
    }
}
