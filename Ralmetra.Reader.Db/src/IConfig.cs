using System;

using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Selects which server environment or store the app talks to. Unknown is the default value, 0.
    /// </summary>
    public enum ServerConfigType
    {
        Unknown,
        RalmetraRelease,
        RalmetraDevel,
        RalmetraPreprod,
        Local,
        RalmetraIos,
        RalmetraPlay,
        RalmetraAlfa,
        RalmetraAlpha,
        RalmetraCountrySpecific,
        // The German alpha server (the server settings' presets).
        AlphaDE
    }

    /// <summary>
    /// Represents configuration provider for reader
    /// </summary>
    public interface IConfig
    {
        #region Config options

        /// <summary>
        /// Sets whether viewer should ask user on exit
        /// </summary>
        bool AskOnExit { get; set; }

        /// <summary>
        /// Sets whether reader should load plugins automatically
        /// </summary>
        bool AutoLoadPlugins { get; set; }

        /// <summary>
        /// Determines whether the auto update is enabled or disabled.
        /// </summary>
        bool AutoUpdate { get; set; }

        /// <summary>
        /// Sets the currently configured catalogue
        /// </summary>
        string CatalogueHost { get; set; }

        /// <summary>
        /// Sets the port of catalogue
        /// </summary>
        int? CataloguePort { get; set; }

        /// <summary>
        /// Changes your password.
        /// </summary>
        /// <param name="newPass">new password</param>
        void changePassword(string newPass);

        /// <summary>
        /// Clears autocreated epub markers.
        /// </summary>
        void ClearEpubMarkers();

        /// <summary>
        /// Clears the markers under the given directory instead of the default location.
        /// </summary>
        void ClearEpubMarkers(string dir);

        /// <summary>
        /// Sets the core server port.
        /// </summary>
        int CoreServerPort { get; set; }

        /// <summary>
        /// Sets the core version identifier.
        /// </summary>
        long CoreVersion { get; set; }

        /// <summary>
        /// Sets the current disc usage in MB
        /// </summary>
        long CurrentDiscUsage { get; set; }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        long DeviceId { get; }

        /// <summary>
        /// Sets the default folder used for all document storages.
        /// </summary>
        string DocumentFolder { get; set; }

        /// <summary>
        /// Determines whether this instance is activated.
        /// </summary>
        bool IsActivated { get; }

        /// <summary>
        /// Determines whether this instance has a valid or empty device code.
        /// </summary>
        bool IsDeviceIdValidOrEmpty { get; }

        /// <summary>
        /// Sets the current user locale used for all lan requests
        /// </summary>
        string LanLocale { get; set; }

        /// <summary>
        /// Kept separately from LanLocale.
        /// </summary>
        string Country { get; set; }

        /// <summary>
        /// Sets the date of last synchronization
        /// </summary>
        DateTime? LastSync { get; set; }

        /// <summary>
        /// Gets the HTTP port of local server.
        /// </summary>
        int LocalHttpPort { get; set; }

        /// <summary>
        /// Sets the log filename.
        /// </summary>
        string LogFilename { get; set; }

        /// <summary>
        /// Sets max allowed pape rage in days, if item is older, then it's considered
        /// expired and is removed
        /// </summary>
        int? MaxPaperAge { get; set; }

        /// <summary>
        /// Sets how many items are taken from statistics database 
        /// </summary>  
        int? MaxSynStatsSaved { get; set; }

        /// <summary>
        /// Determines whether to auto connect when connected witn WIFI
        /// </summary>
        bool NoAutoWifi { get; set; }

        /// <summary>
        /// Gets the encrypted password used during login
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Sets the current plugin folder
        /// </summary>
        string PluginFolder { get; set; }

        /// <summary>
        /// Sets the current plugin resource folder
        /// </summary>
        string PluginResourceFolder { get; set; }

        /// <summary>
        /// Sets the server address.
        /// </summary>
        string ServerAddress { get; set; }

        /// <summary>
        /// Sets the user data after succesful login.
        /// Saves them into keystore.
        /// Usually called by the LoginHandler.
        /// </summary>
        /// <param name="id">user id</param>
        /// <param name="name">user id name</param>
        /// <param name="pass">login password</param>
        /// <param name="domain">login domain (Ralmetra / Play)</param>
        bool setupUsrData(long id, string name, string pass, Domain domain = default(Domain));

        /// <summary>
        /// Sets the temporary folder used to store document-to-be.
        /// </summary>
        string TempFolder { get; set; }

        /// <summary>
        /// Sets the updater server port.
        /// </summary>
        int UpdaterServerPort { get; set; }

        /// <summary>
        /// Sets the updater version identifier.
        /// </summary>
        long UpdaterVersion { get; set; }

        /// <summary>
        /// Gets the user a.k.a email
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Determines whether to use SSL on each connection
        /// </summary>
        bool UseSSL { get; set; }

        /// <summary>
        /// Sets the wifi communication timeout
        /// </summary>
        int WifiTimeout { get; set; }

        /// <summary>
        /// Stored as a plain setting with no unit or range enforced by this contract.
        /// </summary>
        int PageHeight{get; set;}
        #endregion

        #region special config structures

        /// <summary>
        /// Gets the debug settings
        /// </summary>
        DebugSettings DebugSettings { get; }

        /// <summary>
        /// accounts to which you have been logged in.
        /// contain only email.
        /// </summary>
        ExternalAccountsList ExternalAccounts { get; }

        /// <summary>
        /// Domain of the session now in use. The IsLoggedIn flags below report each domain
        /// separately.
        /// </summary>
        Domain CurrentlyLoggedInDomain { get; }

        string RalmetraUserName { get; }

        bool IsLoggedInRalmetra { get; }
        bool IsLoggedInPlay { get; }
        bool IsLoggedInApple { get; }
        bool IsLoggedInSamsung { get; }
        bool IsLoggedInTalvoZo { get; }
        bool IsLoggedInPlus { get; }
        /// <summary>
        /// Generic form of the per-domain IsLoggedIn properties.
        /// </summary>
        bool IsLoggedInDomain(Domain d);

        int NewWordsToReport { get; set; }

        #endregion

        #region access to different configuration areas

        /// <summary>
        /// Gets the number of pages left.
        /// </summary>
        double? RalmetraPagesLeft { get; }

        /// <summary>
        /// Gets the GUI config provider
        /// </summary>
        IGuiConfigInfo GuiSettings { get; }

        /// <summary>
        /// Gets the notepad document
        /// </summary>
        DocumentInfo NotepadDocument { get; }

        /// <summary>
        /// Gets the viewer config provider
        /// </summary>
        IViewerConfig ViewerSettings { get; }

        /// <summary>
        /// Gets the audio config provider
        /// </summary>
        IAudioConfig AudioSettings { get; }

        /// <summary>
        /// Gets the TTS settings provider
        /// </summary>
        ITTSSettings TTSSettings { get; }

        /// <summary> 
        /// Gets the Sync settings provider
        /// </summary>
        ISyncSettings SyncSettings { get; }

        /// <summary>
        /// Gets the wall settings provider
        /// </summary>
        AbstractWallConfigInfo WallSettings { get; }

        /// <summary>
        /// Gets the catalogue filters provider
        /// </summary>
        AbstractCatalogueLanFilter CatalogueFilters { get; }

        /// <summary>
        /// Gets the data and settings that Notes module uses
        /// </summary>
        IUserItemSettings NotesSettings { get; }

        /// <summary>
        /// Account balance and loyalty data of the signed-in user.
        /// </summary>
        IAccountInfo AccountData { get; }

        #endregion

        /// <summary>
        /// Returns the cached subscription state. UpdateUnlimitedState replaces it with a server
        /// response.
        /// </summary>
        AbstractUnlimitedInfo GetCurrentUnlimitedState();

        void UpdateUnlimitedState(AbstractUnlimitedResponse resp);

        /// <summary>
        /// Sums up the cached state as one UnlimitedAccess level.
        /// </summary>
        UnlimitedAccess GetUnlimitedAccess();

        bool CanDownloadUnlimited { get; }
        bool CanReadUnlimited { get; }
        bool CanPurchaseUnlimited { get; }

        /// <summary>
        /// How long read-only access remains in effect.
        /// </summary>
        TimeSpan GetConditionalReadOnlyAccess();

        /// <summary>
        /// Null when there is no earlier run recorded.
        /// </summary>
        DateTime? LastRunUtc { get; }

        DateTime CurrentStartTimeUtc { get; }

        /// <summary>
        /// Deletes plugins and manuals along with their databases.
        /// </summary>
        void deactivate();

        /// <summary>
        /// Compares expected value of known file header with actual file header.
        /// </summary>
        /// <returns>True <=> integrity is not corrupted</returns>
        bool CheckCryptographicIntegrity();

        /// <summary>
        /// Determines if we should override automatic browser login
        /// </summary>
        bool NoBrowserAuth { get; set; }

        /// <summary>
        /// True when the database was created during this start rather than opened.
        /// </summary>
        bool WasCreated { get; }

        /// <summary>
        /// Runs raw SQL with no parameters, so callers must build the text themselves.
        /// </summary>
        void Execute(string sql);
        bool tableExists(string tableName);
        bool ColumnExists(string tableName, string columnName);

        /// <summary>
        /// Returns device id as 8 bytes
        /// </summary>
        byte[] RawDeviceId(bool forceRead = false);

        /// <summary>
        /// Non-throwing form of RawDeviceId. forceRead bypasses any cached value.
        /// </summary>
        bool TryGetDeviceId(out long devid, bool forceRead = false);

        /// <summary>
        /// Rewrites the stored device code, using the old activation code as input.
        /// </summary>
        void FixDeviceCode(string oldActivationCode);

        bool WasBookshelvesTutorialDialogShown { get; set; }

        bool WasUserRatingTutorialDialogShown { get; set; }

        bool WasWelcomeDialogShown { get; set; }

        bool WasAudiobookDialogShown { get; set; }

        bool WasUpdateToAudiobooksFinished { get; set; }

        bool CanAudioOptionsBeShown();

        string PushRegistrationId { get; set; }

        bool HasPushRegistrationId { get; }

        bool TrashedAudiobooksWasRemoved { get; set; }

        bool WasApplicationUpdated { get; set; }

        /// <summary>
        /// Null until a schema version has been stored.
        /// </summary>
        long? ConfigDbVersion { get; set; }

        long? DocDbVersion { get; set; }

        string UserBrand { get; set; }

        bool IsCryptOk();

        bool CanCryptWithCode(string code);

        /// <summary>
        /// Returns whether the device id could be restored from the given code.
        /// </summary>
        bool RestoreDeviceId(string code);

        IPublicationRestoreService PublicationRestoreService(string code);
    }
}
