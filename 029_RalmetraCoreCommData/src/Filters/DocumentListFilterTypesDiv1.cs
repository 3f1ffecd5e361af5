namespace Ralmetra.Core.Comm.Data.Filters
{
    /// <summary>
    /// The types of a document list filter (DocumentListFilter.Type): the document id, its
    /// version, samples only, only the version the shop offers now, the content types the device
    /// takes, and whether it takes hybrid (dual comics) issues.
    /// </summary>
    public enum DocumentListFilterTypesDiv1 : short
    {
        Id = 10,
        Version = 11,
        Sample = 12,
        AvailableVersionOnly = 13,
        SutibleContentTypes = DocumentListFilter.Identifier,
        SupportsDualComicsIssue = 15
    }
}
