namespace Ralmetra.Reader.Sync
{
    /// <summary>
    /// Represents synchronization "scope" i.e. subject of sync process
    /// </summary>
    enum SyncSubject
    {
        /// <summary>
        /// synchronize all catalogs
        /// </summary>
        ALL,
        /// <summary>
        /// synchronize all documents from _both_ catalogs
        /// </summary>
        ALL_DOCUMENTS,
        /// <summary>
        /// synchronize one specific document
        /// </summary>
        ONE_DOCUMENT,
        /// <summary>
        /// synchronize catalogue item described by CatalogueItem class
        /// </summary>
        CATALOGUE_ITEM,
        /// <summary>
        /// synchronize additional content, i.e. all attributes of a document except the document itsef
        /// </summary>
        SINGLE_CONTENT,
        /// <summary>
        /// synchronize document shelfs
        /// </summary>
        SHELFS
    }
}
