namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Which push service issued a registration token. Android (0) is the type tokens stored
    /// before the type was recorded carry.
    /// </summary>
    public enum PushTokenType
    {
        Android,
        Fcm,
        Galvorio,
        Msal,
    }
}
