/*
 * Reports a fixed car state: the car interface is never supported or connected, and the mobile app
 * always counts as loaded.
 */
using Ralmetra.Car;

namespace Ralmetra.Droid.AudioBrowser
{
    public class AndroidAutoAvailabilityService : ICarAvailabilityService
    {
        public bool IsCarInterfaceSupported => false;

        public bool IsCarInterfaceConnected => false;

        public bool IsMobileAppLoaded => true;
    }
}
