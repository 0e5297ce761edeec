/*
 * Low-level transport: Execute takes request bytes and returns reply bytes. It is disposable and
 * has toggles for tracing and LRC checking, with communication settings passed as a string array.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel
{
    interface ILLevel : IDisposable
    {
        bool Trace { get; set; }
        byte[] Execute(byte[] data);
        void SetCommunication(string[] args);
        void SetTrace(bool trace);
        void SetLrcCheck(bool enabled);
    }
}
