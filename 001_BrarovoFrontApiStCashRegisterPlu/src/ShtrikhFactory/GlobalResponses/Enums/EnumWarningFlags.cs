/*
 * Warning bits as flags; None, meaning no bits set, is the only named value.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    [Flags]
	public enum EnumWarningFlags : byte
	{
        None = 0x00
	}
}
