namespace Ralmetra.Mobile.Common.Data
{
    public enum ShelfSortOrder
    {
        LastUpdate,
        ByLastReadDateDsc,
    }
}
