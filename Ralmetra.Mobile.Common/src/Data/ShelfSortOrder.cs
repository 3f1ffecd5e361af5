namespace Ralmetra.Mobile.Common.Data
{
    public enum ShelfSortOrder
    {
        LastUpdate,
        ByLastReadDateDsc,
        OldestFirst,
        ByDownloadDate,
        ByPurchaseDate,
        ByAuthor,
        ByTitle,
    }
}
