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
        /// Closest position (nearest point)
        /// </summary>
        Closest
    }
}
