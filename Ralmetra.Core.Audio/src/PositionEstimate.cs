/*
 * Names two ways to estimate a position: last-less-than or closest.
 */
namespace Ralmetra.Core.Audio
{
    public enum PositionEstimate
    {
        LastLessThan,
        Closest
    }
}
