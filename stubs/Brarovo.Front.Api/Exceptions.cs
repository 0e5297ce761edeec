// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System;

namespace Brarovo.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    public class PaymentSystemRegistrationException : Exception
    {
        public PaymentSystemRegistrationException(string message) : base(message) { }
    }

    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }

        public DeviceException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public int ErrorCode { get; }
    }

    public class DeviceNotStartedException : DeviceException
    {
        public DeviceNotStartedException(string message) : base(message) { }
    }

    // The meaning of the bool argument is not visible from the plug-ins (they always pass false).
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }

        public PaymentActionFailedException(string message, bool flag) : base(message) { }
    }

    public class PaymentActionCancelledException : Exception
    {
        public PaymentActionCancelledException(string message, bool flag) : base(message) { }
    }
}
