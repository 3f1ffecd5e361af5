namespace Ralmetra.Core.Audio
{
    /// <summary>
    /// Type of position search in list of items
    /// </summary>
    public enum PositionEstimate
    {
        /// <summary>
        /// Position less then
        /// </summary>
        LastLessThan,

        /// <summary>
        /// The same search as LastLessThan: the last position at or before the one asked for
        /// </summary>
        Precise = LastLessThan,

        /// <summary>
        /// Closest position (nearest point)
        /// </summary>
        Closest
    }
}
