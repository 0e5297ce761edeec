/*
 * Contract storing a NIP string per order id, with lookup, presence check, removal, and validation
 * that reports errors through an out string.
 */
using System;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface
{
    internal interface INipManager
    {
        string GetNip(Guid orderId);

        void SetNip(Guid orderId, string nip);

        void CleanNip(Guid orderId);

        bool HaveNip(Guid orderId);

        bool IsNipValid(string nip, out string error);
    }
}
