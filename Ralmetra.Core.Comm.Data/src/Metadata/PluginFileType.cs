namespace Ralmetra.Core.Comm.Data.Metadata
{
    /// <summary>Kind of a plugin file (a byte on the wire); the values come from the server.</summary>
    public enum PluginFileType : byte
    {
    }
}
