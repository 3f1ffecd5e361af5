/*
 * Exception reporting that no storage was found on an MTP device; it appends the inner exception's
 * message and keeps that exception as its cause.
 */
using System;

namespace Ralmetra.Kindle.MacUsb.Exceptions
{
    public class NoStorageOnMtpException : Exception
    {
        public NoStorageOnMtpException(Exception e) : base($"No storage detected on mtp device. {e.Message}", e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
        }
    }
}
