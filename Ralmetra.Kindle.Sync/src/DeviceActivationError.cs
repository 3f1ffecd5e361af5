/*
 * Wraps a failed device activation as an error code paired with an exception. Both constructors
 * are private, so instances come only from the three static factories. NoNetworkAvailable builds a
 * fresh instance on every get, carrying a localized message. The other two wrap an exception that
 * has already been caught.
 */
using System;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Kindle.Sync
{
    public class DeviceActivationError
    {
        public static DeviceActivationError NoNetworkAvailable
        {
            get { return new DeviceActivationError(DeviceActivationErrorCode.NoNetworkAvailable); }
        }

        public static DeviceActivationError ProtocolError(ProtocolException e)
        {
            return new DeviceActivationError(DeviceActivationErrorCode.ProtocolError, e);
        }

        public static DeviceActivationError GeneralError(Exception e)
        {
            return new DeviceActivationError(DeviceActivationErrorCode.GeneralError, e);
        }

        private DeviceActivationError(DeviceActivationErrorCode errorCode)
        {
            ErrorCode = errorCode;
            switch (errorCode)
            {
                case DeviceActivationErrorCode.NoNetworkAvailable:
                    Exception = new Exception(StringResources.CheckInternetConnection);
                    return;
                // Only NoNetworkAvailable gets a message built here; any other code passed to this
                // constructor throws, so a new code needs a case here or must go through the
                // constructor that takes an exception.
                default:
                    throw new ArgumentOutOfRangeException(nameof(errorCode), errorCode, null);
            }
        }

        private DeviceActivationError(DeviceActivationErrorCode errorCode, Exception e)
        {
            ErrorCode = errorCode;
            // A null exception is rejected, so Exception is never null on any instance.
            Exception = e ?? throw new ArgumentNullException(nameof(e));
        }

        public Exception Exception { get; }
        public DeviceActivationErrorCode ErrorCode { get; }
    }
}
