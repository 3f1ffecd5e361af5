namespace Ralmetra.Car
{
    /// <summary>
    /// Whether the platform offers a car interface (Android Auto and the like), whether one is
    /// connected now, and whether the app's own screens are loaded.
    /// </summary>
    public interface ICarAvailabilityService
    {
        bool IsCarInterfaceSupported { get; }

        bool IsCarInterfaceConnected { get; }

        bool IsMobileAppLoaded { get; }
    }
}
