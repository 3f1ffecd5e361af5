/*
 * Names the three phases the device recycle screen can be in.
 */
namespace Ralmetra.Shelf.Kindle.DeviceRecycle
{
    public enum DeviceRecycleStep
    {
        RecycleInformation,
        RecycleInProgress,
        RefreshUnlimitedStateInProgress
    }
} 
