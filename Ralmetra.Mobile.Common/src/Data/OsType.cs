namespace Ralmetra.Mobile.Common.Data
{
    public enum OsType
    {
        Android,
        iOS,
        Droid = Android,
    }
}
