namespace Ralmetra.Mobile.Db.Settings
{
    /// <summary>
    /// Producer side of the settings events; Init starts watching the database.
    /// </summary>
    public interface ISettingsNotificationController
    {
        void Init();
    }
}
