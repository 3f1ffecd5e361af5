/*
 * Playback settings whose initializers give a speed of 1.0 and 30 for both skip values when an
 * instance is created and these properties are left unset.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Settings
{
    public class AudioSettingsDto
    {
        public float PlaybackSpeed { get; set; } = 1.0f;

        public int SkipTimeForward { get; set; } = 30;

        public int SkipTimeBack { get; set; } = 30;

        private bool _downloadWhenWifi = true;

        public bool DownloadWhenWifi
        {
            set
            {
                _downloadWhenWifi = value;
            }
        }
    }
}
