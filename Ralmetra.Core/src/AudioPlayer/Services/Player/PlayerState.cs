/*
 * Player states as single-bit flags, each shifted left from the one before, running from
 * NotInitialized at 1 to Faulted at 32.
 */
using System;

namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    [Flags]
    public enum PlayerState
    {
        NotInitialized = 1,

        Initialized = NotInitialized << 1,

        Playing = Initialized << 1,

        Skipping = Playing << 1,

        Paused = Skipping << 1,

        Faulted = Paused << 1
    }
}
