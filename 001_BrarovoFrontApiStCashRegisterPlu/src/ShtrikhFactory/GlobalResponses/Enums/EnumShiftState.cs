/*
 * Flag for a closed or opened shift, stored in one byte.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumShiftState : byte
    {
        Closed = 0,
        Opened = 1
    }
}
