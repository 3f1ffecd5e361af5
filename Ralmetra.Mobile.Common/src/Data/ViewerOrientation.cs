namespace Ralmetra.Mobile.Common.Data
{
    public enum ViewerOrientation
    {
        System,
        Portrait,
    }
}
