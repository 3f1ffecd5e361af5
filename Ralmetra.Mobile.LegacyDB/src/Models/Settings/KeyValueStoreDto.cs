/*
 * Settable flags recording whether the application was updated, whether several dialogs were shown
 * and whether the audiobooks update finished; each starts as false.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Settings
{
    public class KeyValueStoreDto
    {
        private bool _wasAudiobookDialogShown;
        
        public bool WasApplicationUpdated { get; set; }

        public bool WasBookshelvesTutorialDialogShown { get; set; }

        public bool WasUpdateToAudiobooksFinished { get; set; }

        public bool WasWelcomeDialogShown { get; set; }

        public bool WasAudiobookDialogShown
        {
            set { _wasAudiobookDialogShown = value; }
        }
    }
}
