namespace Ralmetra.Mobile.Common.Data
{
    public enum ShelfViewType
    {
        Tile,
        List,
    }
}
