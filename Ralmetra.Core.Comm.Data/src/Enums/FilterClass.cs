namespace Ralmetra.Core.Comm.Data.Enums
{
    /// <summary>Leading class byte of a query filter.</summary>
    public enum FilterClass : byte
    {
        COMBINED = 1,
        DOCUMENT = 2,
        PLUGIN = 3,
        OPTIONS = 4,
    }
}
