namespace Ralmetra.Core.Comm.Data.Metadata
{
    /// <summary>Database a script runs against; the values come from the server.</summary>
    public enum DatabaseType : byte
    {
    }
}
