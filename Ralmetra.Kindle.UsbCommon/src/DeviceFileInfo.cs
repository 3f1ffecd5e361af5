/*
 * Immutable description of one device file: a non-blank full name plus a last-write time wrapped
 * in Option, which callers may pass as None.
 */
using System;
using Optional;

namespace Ralmetra.Kindle.UsbCommon
{
    public class DeviceFileInfo
    {
        public string FullName { get; }
        public Option<DateTime> LastWriteTime { get; }

        public DeviceFileInfo(string fullName, Option<DateTime> lastWriteTime)
        {
            if (string.IsNullOrWhiteSpace(fullName))
                throw new ArgumentNullException(nameof(fullName));

            FullName = fullName;
            LastWriteTime = lastWriteTime;
        }
    }
}
