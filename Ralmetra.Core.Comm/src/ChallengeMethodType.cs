/*
 * Challenge method values under [Flags]: Hash is 0, and Other sets all eight low bits (0xFF).
 */
using System;

namespace Ralmetra.Core.Comm
{
    [Flags]
    public enum ChallengeMethodType
    {
        Hash = 0,
        Other = 0xFF
    }
}
