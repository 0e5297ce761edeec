/*
 * Says whether data for the current document has been received, as one byte.
 */
namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumDocumentDataState : byte
    {
        NoData = 0x00,
        DataReceived = 0x01
    }
}
