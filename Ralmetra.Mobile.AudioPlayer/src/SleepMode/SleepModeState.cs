/*
 * Flags enum with values 1, 2 and 4, so states can combine; Initialized | Stopped is 5.
 */
using System;

namespace Ralmetra.Mobile.AudioPlayer.SleepMode
{
    [Flags]
    public enum SleepModeState
    {
        Initialized = 1,    
        InProgress = 1 << 1,
        Stopped = 1 << 2
    }
}
