namespace Ralmetra.MainMenu
{
    /// <summary>
    /// What the main menu shows besides its entries: the app's version and whether a
    /// synchronization is running (the sync entries are then busy).
    /// </summary>
    public sealed class MainMenuViewState
    {
        private MainMenuViewState(string appVersion, bool isSynchronizing)
        {
            AppVersion = appVersion;
            IsSynchronizing = isSynchronizing;
        }

        public string AppVersion { get; }

        public bool IsSynchronizing { get; }

        public static MainMenuViewState Default(string appVersion, bool isSynchronizing) => new(appVersion, isSynchronizing);

        public MainMenuViewState WithSynchronizing(bool isSynchronizing) => new(AppVersion, isSynchronizing);
    }
}
