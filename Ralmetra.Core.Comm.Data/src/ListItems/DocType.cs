namespace Ralmetra.Core.Comm.Data.ListItems
{
    /// <summary>Leading type byte of a document-list item.</summary>
    public enum DocType : byte
    {
        RAW = 0,
        DRM = 1,
        LIMITED_DOCUMENT = 2,

        PROTECTED = DRM,
        UNLIMITED = LIMITED_DOCUMENT,
    }
}
