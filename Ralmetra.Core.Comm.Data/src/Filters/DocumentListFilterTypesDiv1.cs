using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Data.Filters
{
    /// <summary>
    /// The document list's names for the filter types (DocumentListFilter.Type) a sync sends, each
    /// with the argument its filter type takes: the document id, its version, samples only, the
    /// first sync's flag (the one boolean type besides the dual-issue one), the content types the
    /// device takes, and whether it takes hybrid (dual comics) issues.
    /// </summary>
    public enum DocumentListFilterTypesDiv1 : short
    {
        Id = FilterTypes.ID,
        Version = FilterTypes.EQUAL,
        Sample = FilterTypes.INT,
        AvailableVersionOnly = FilterTypes.INCLUDE_TRASH_DATA,
        SutibleContentTypes = FilterTypes.DOCUMENT_CONTENT_TYPE,
        SupportsDualComicsIssue = FilterTypes.BOOL
    }
}
