using System;

namespace Ralmetra.Kindle.UsbCommon.Exceptions
{
    /// <summary>Reported when a Kindle's serial number cannot be read from its device id.</summary>
    public class SerialNotFoundException : Exception
    {
        public SerialNotFoundException() : base("Kindle serial number not found in the device id")
        {
        }
    }
}
