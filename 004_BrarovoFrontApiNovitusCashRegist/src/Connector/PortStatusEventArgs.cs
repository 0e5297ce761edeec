/*
 * Event arguments and matching handler delegate that report a port's new status, Closed or Opened.
 * The status is fixed at construction and exposed read-only.
 */
using System;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Connector
{
    delegate void PortStatusEventHandler(object sender, PortStatusEventArgs e);
    
    class PortStatusEventArgs : EventArgs
    {
        public enum StatusType
        {
            Closed,
            Opened
        }

        public PortStatusEventArgs(StatusType newStatus)
        {
            status = newStatus;
        }

        StatusType status;

        public StatusType Status
        {
            get { return status; }
        }
    }
}
