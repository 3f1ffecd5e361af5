namespace Ralmetra.Viewer.BuyEbook
{
    /// <summary>
    /// Why the e-book of an audiobook could not be opened: the steps that
    /// IEbookNotOwnedService.TryToOpenEbookFromAudio goes through (the e-book's format, its
    /// purchase, the sync that brings it, the download of its content).
    /// </summary>
    public enum BuyEbookError
    {
        EbookNotAvailable,
        PurchaseFailed,
        SyncFailed,
        DownloadFailed
    }
}
