namespace Ralmetra.Core.Comm.Data.Enums
{
    /// <summary>Filter types only document-list filters know.</summary>
    public enum DocumentFilterTypes : short
    {
        FILENAME = 101,
        SOURCE_PLUGIN = 102,
        STATE = 103,
        TYPE = 104,
    }
}
