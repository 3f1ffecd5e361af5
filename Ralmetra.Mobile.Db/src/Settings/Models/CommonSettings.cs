/*
 * Holds general app flags in a Realm object with primary key 1, changed only through this.Write by
 * the legacy import, migration and reset methods. ShowOnlyUnlimited is nullable and is exposed as
 * an Option: null gives None, a value gives Some. Its notification is raised again under the
 * Option's name whenever the stored value changes.
 */
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Optional;
using PropertyChanged;
using Realms;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    [Preserve(AllMembers = true)]
    internal class CommonSettings : RealmObject, ICommonSettings, IImportCommonSettings
    {
        public const int CommonSettingsId = 1;

        [PrimaryKey]
        [DoNotNotify]
        public int Id { get; set; } = CommonSettingsId;

        [DoNotNotify]
        public bool RestoreFromTrashWithoutPrompt { get; set; }

        /// <summary>
        /// Null on a new instance, which the Option view turns into None; once set to true or false
        /// it reads Some of that value.
        /// </summary>
        [DoNotNotify]
        public bool? ShowOnlyUnlimited { get; set; }
        
        public Option<bool> ShowOnlyUnlimitedContentInCatalogue => ShowOnlyUnlimited.ToOption();

        [DoNotNotify]
        public bool WasApplicationUpdated { get; set; }
        
        [DoNotNotify]
        public bool WasAudiobookDialogShown { get; set; }
        
        [DoNotNotify]
        public bool WasBookshelvesTutorialDialogShown { get; set; }
        
        [DoNotNotify]
        public bool WasUpdateToAudiobooksFinished { get; set; }
        
        [DoNotNotify]
        public bool WasWelcomeDialogShown { get; set; }
        
        [DoNotNotify]
        public bool WasDbMigrated { get; set; }

        /// <summary>
        /// The Option view has no storage, so a change to ShowOnlyUnlimited is raised again under
        /// ShowOnlyUnlimitedContentInCatalogue's name.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(ShowOnlyUnlimited):
                    RaisePropertyChanged(nameof(ShowOnlyUnlimitedContentInCatalogue));
                    break;
            }
        }

        /// <summary>
        /// Takes only the two GUI fields from the legacy DTO; the other flags keep their current
        /// values.
        /// </summary>
        public void ImportLegacyGuiData(GuiDto gui)
        {
            this.Write(
                () =>
                {
                    RestoreFromTrashWithoutPrompt = gui.RestoreFromTrashWithoutPrompt;
                    ShowOnlyUnlimited = gui.ShowOnlyUnlimitedContentInCatalogue;
                }
            );
        }

        public void ImportLegacyKeyValueData(KeyValueStoreDto dto)
        {
            this.Write(
                () =>
                {
                    WasApplicationUpdated = dto.WasApplicationUpdated;
                    WasAudiobookDialogShown = dto.WasWelcomeDialogShown;
                    WasBookshelvesTutorialDialogShown = dto.WasBookshelvesTutorialDialogShown;
                    WasUpdateToAudiobooksFinished = dto.WasUpdateToAudiobooksFinished;
                    WasWelcomeDialogShown = dto.WasWelcomeDialogShown;
                }
            );
        }

        /// <summary>
        /// Sets WasDbMigrated; nothing in this class clears it again, since RestoreDefault leaves
        /// it out.
        /// </summary>
        public void MigrationFinished()
        {
            this.Write(
                () =>
                {
                    WasDbMigrated = true;
                }
            );
        }

        /// <summary>
        /// ShowOnlyUnlimited is reset to false rather than null, so afterwards the Option reads
        /// Some(false) instead of None; WasDbMigrated is not touched.
        /// </summary>
        public void RestoreDefault()
        {
            this.Write(
                () =>
                {
                    RestoreFromTrashWithoutPrompt = false;
                    ShowOnlyUnlimited = false;
                    WasApplicationUpdated = false;
                    WasAudiobookDialogShown = false;
                    WasBookshelvesTutorialDialogShown = false;
                    WasUpdateToAudiobooksFinished = false;
                    WasWelcomeDialogShown = false;
                }
            );
        }
    }
}
