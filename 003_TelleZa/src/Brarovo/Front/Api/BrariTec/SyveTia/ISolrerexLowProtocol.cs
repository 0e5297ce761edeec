/*
 * Contract for a disposable command channel: string arguments configure the connection, a port is
 * opened and closed, and each command string returns a reply string.
 */
using System;

namespace Brarovo.Front.Api.BrariTec.SyveTia
{
    public interface ISolrerexLowProtocol:IDisposable
    {
        public delegate void TransmissionDelegate(string message);
        event TransmissionDelegate TransmissionEvent;
        void Notify(string message);
        void SetCommunication(string[] args);
        string Execute(string command);
        void OpenPort();
        void ClosePort();
    }
}
