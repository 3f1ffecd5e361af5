/*
 * Holds a single SyncAuto flag, which is false unless set.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Settings
{
    public class SyncSettingsDto
    {
        public bool SyncAuto { get; set; }
    }
}
