namespace Ralmetra.Core.Comm.Data.Metadata
{
    /// <summary>Leading type byte of an item inside a metadata block.</summary>
    public enum ItemDataType : byte
    {
        FILE = 1,
        PLUGIN = 2,
        USER_FILE = 3,
        SCRIPT = 4,
        URL_CONTENT_REF = 5,
    }
}
