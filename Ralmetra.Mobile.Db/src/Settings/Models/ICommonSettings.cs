using Optional;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;
using System.ComponentModel;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// The stored CommonSettings read and changed through its methods; each change runs in a write transaction.
    /// </summary>
    public interface ICommonSettings : IConfigItem, INotifyPropertyChanged
    {
        int Id { get; }

        bool RestoreFromTrashWithoutPrompt { get; }

        bool? ShowOnlyUnlimited { get; }

        Option<bool> ShowOnlyUnlimitedContentInCatalogue { get; }

        bool WasApplicationUpdated { get; }

        bool WasAudiobookDialogShown { get; }

        bool WasBookshelvesTutorialDialogShown { get; }

        bool WasUpdateToAudiobooksFinished { get; }

        bool WasWelcomeDialogShown { get; }

        bool WasDbMigrated { get; }

        void MigrationFinished();
    }
}
