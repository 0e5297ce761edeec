/*
 * Internal enumeration of two link kinds, COM and ETHERNET, numbered from one.
 */
namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums
{
    internal enum ConnectionType
    {
        COM = 1,
        ETHERNET = 2
    } 
}
