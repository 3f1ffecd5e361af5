namespace Ralmetra.Core.Comm.Data.Enums
{
    /// <summary>Filter types only plugin-list filters know.</summary>
    public enum PluginFilterTypes : short
    {
        FILENAME = 101,
        PLUGIN_TYPE = 102,
    }
}
