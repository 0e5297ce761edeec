/*
 * Provides a reference-counted pair of trace sources for serial port stream and read-to tracing,
 * along with an exception type and event-argument types that carry trace data. Open and Close
 * share one lock and one counter: the first Open creates both sources, and the Close that brings
 * the count back to zero disposes them. The accessor methods read whichever sources exist at the
 * time of the call.
 */
namespace Faults
{
    using System;

    internal class FaultException : Exception
    {
        private static FaultException instance;

        public FaultException()
        {
        }

        public FaultException(string message)
            : base(message)
        {
        }

        public FaultException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Returns true while the static instance field is null, which is also the value
        /// GetInstance would return.
        /// </summary>
        internal static bool HasNoInstance()
        {
            return instance == null;
        }

        internal static FaultException GetInstance()
        {
            return instance;
        }
    }
}

namespace Logging
{
    using System.Diagnostics;
    using System.Threading;
    using FKkgFiM4U7jdb4mpfGFX;

    internal abstract class TraceLog
    {
        /// <summary>
        /// Guards openCount and both sources, and is created in the static constructor so it exists
        /// before any Open or Close locks on it.
        /// </summary>
        private static readonly object syncRoot;
        /// <summary>
        /// Counts Open calls not yet matched by Close, so Open and Close must be called in pairs.
        /// </summary>
        private static int openCount;
        private static LateBoundType portSource;
        private static LateBoundType readToSource;
        private static TraceLog singleton;

        public static void Open()
        {
            bool lockTaken = false;
            try
            {
                // Enter sets lockTaken only once the lock is held, so the finally block releases
                // the monitor only if it was acquired.
                Monitor.Enter(syncRoot, ref lockTaken);
                openCount++;
                // Only the first opener builds the sources, so at counts of 2 or 3 the sources
                // created at count 1 are reused.
                if (openCount == 1)
                {
                    portSource = new LateBoundType("IO.Ports.SerialPortStream");
                    readToSource = new LateBoundType("IO.Ports.SerialPortStream_ReadTo");
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        public static void Close()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);
                // An extra Close drives the count below zero, so the next Open reaches zero, not
                // one, and creates nothing.
                openCount--;
                if (openCount == 0)
                {
                    // Each source is disposed and then nulled so that the next Open at count one
                    // builds fresh ones.
                    if (readToSource != null)
                    {
                        readToSource.Dispose();
                        readToSource = null;
                    }

                    if (portSource != null)
                    {
                        portSource.Dispose();
                        portSource = null;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Reads the field without taking the lock, so this works only between the first Open and
        /// the last Close; outside that window portSource is null and the call throws
        /// NullReferenceException.
        /// </summary>
        public static TraceSource PortTrace()
        {
            return portSource.GetTraceSource();
        }

        public static bool PortShouldTrace(TraceEventType eventType)
        {
            return portSource.ShouldTrace(eventType);
        }

        /// <summary>
        /// Has the same Open-to-Close window as PortTrace, but uses the read-to source.
        /// </summary>
        public static TraceSource ReadTrace()
        {
            return readToSource.GetTraceSource();
        }

        public static bool ReadShouldTrace(TraceEventType eventType)
        {
            return readToSource.ShouldTrace(eventType);
        }

        static TraceLog()
        {
            syncRoot = new object();
        }

        internal static bool HasNoSingleton()
        {
            return singleton == null;
        }

        internal static TraceLog GetSingleton()
        {
            return singleton;
        }
    }
}

namespace EventPayloads
{
    using System;
    using yoegZQMfAFAKc0L1Bmnn;

    internal class SessionEventArgs : EventArgs
    {
        private Tracing.TraceEventInfo session;
        private static SessionEventArgs cachedInstance;

        public SessionEventArgs(Tracing.TraceEventInfo session)
        {
            this.session = session;
        }

        public Tracing.TraceEventInfo Session()
        {
            return session;
        }

        internal static bool HasNoCachedInstance()
        {
            return cachedInstance == null;
        }

        internal static SessionEventArgs GetCachedInstance()
        {
            return cachedInstance;
        }
    }
}

namespace EventPayloads
{
    using System;
    using yoegZQMfAFAKc0L1Bmnn;

    internal class StatusEventArgs : EventArgs
    {
        private Tracing.TraceStateInfo status;
        /// <summary>
        /// Unlike the session counterpart this cache field is internal, so other code in the
        /// assembly can set it directly.
        /// </summary>
        internal static StatusEventArgs cachedInstance;

        public StatusEventArgs(Tracing.TraceStateInfo status)
        {
            this.status = status;
        }

        public Tracing.TraceStateInfo Status()
        {
            return status;
        }

        internal static bool HasNoCachedInstance()
        {
            return cachedInstance == null;
        }

        internal static StatusEventArgs GetCachedInstance()
        {
            return cachedInstance;
        }
    }
}
