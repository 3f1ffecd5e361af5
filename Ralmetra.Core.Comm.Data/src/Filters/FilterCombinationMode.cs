namespace Ralmetra.Core.Comm.Data.Filters
{
    /// <summary>How a combined filter joins its filters (a byte on the wire).</summary>
    public enum FilterCombinationMode : byte
    {
        OR = 0,
    }
}
