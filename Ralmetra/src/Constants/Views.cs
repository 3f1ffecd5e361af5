/*
 * String keys for the app's views and dialogs, kept as constants. Most use nameof, so each value
 * equals its own identifier and renaming a constant changes its stored string as well. A second
 * group uses literals with an underscore, naming a sub-view as a base view plus a suffix. Because
 * they are const, the values are copied into every assembly that reads them when it compiles, so
 * changing one means rebuilding those assemblies.
 */
namespace Ralmetra.Constants;

public static class Views
{
    /// <summary>
    /// nameof yields the bare identifier, so the value here is the text WelcomeView.
    /// </summary>
    public const string WelcomeView = nameof(WelcomeView);
    public const string MainView = nameof(MainView);
    public const string DashboardView = nameof(DashboardView);
    public const string CatalogueView = nameof(CatalogueView);
    public const string BookshelfView = nameof(BookshelfView);
    public const string SearchView = nameof(SearchView);
    public const string MainMenuView = nameof(MainMenuView);
    public const string PublicationOptionsView = nameof(PublicationOptionsView);
    public const string ViewerView = nameof(ViewerView);
    public const string ReaderSettingsView = nameof(ReaderSettingsView);
    public const string AppLoginView = nameof(AppLoginView);
    public const string OperatorLoginView = nameof(OperatorLoginView);
    public const string OperatorChooseView = nameof(OperatorChooseView);

    public const string DialogView = nameof(DialogView);
    public const string PlayerView = nameof(PlayerView);
    public const string CollectionOptionsView = nameof(CollectionOptionsView);
    public const string InputCollectionDialogView = nameof(InputCollectionDialogView);
    public const string BrowserViewBottom = nameof(BrowserViewBottom);
    public const string PasswordActionDialogView = nameof(PasswordActionDialogView);
    public const string MainSettingsView = nameof(MainSettingsView);
    public const string AppLegalInfoView = nameof(AppLegalInfoView);
    public const string RecommendToFriendsView = nameof(RecommendToFriendsView);
    public const string SubscriptionView = nameof(SubscriptionView);
    public const string ChooseCountryView = nameof(ChooseCountryView);
    public const string PriceListView = nameof(PriceListView);

    /// <summary>
    /// A literal because the value PlayerView_Settings differs from the constant's name
    /// PlayerViewSettings, and nameof would drop the underscore.
    /// </summary>
    public const string PlayerViewSettings = "PlayerView_Settings";
    public const string PlayerViewTOC = "PlayerView_TOC";
    public const string ViewerViewImagePreview = "ViewerView_ImagePreview";
    public const string ViewerViewSearch = "ViewerView_Search";
    public const string ViewerViewTOC = "ViewerView_TOC";
    /// <summary>
    /// A literal equal to its own name, so unlike the nameof entries it does not follow a rename of
    /// the constant.
    /// </summary>
    public const string ChangeCountryView = "ChangeCountryView";
    public const string ChangeThemeView = nameof(ChangeThemeView);
    public const string RateAppDialogView = nameof(RateAppDialogView);
    public const string ReportErrorDialogView = nameof(ReportErrorDialogView);
    public const string MainStoreView = nameof(MainStoreView);
    public const string DeleteAccountView = nameof(DeleteAccountView);
    public const string ShelfFiltersView = nameof(ShelfFiltersView);
    public const string ChoosePresentationModeView = nameof(ChoosePresentationModeView);
    public const string KindleShelfFiltersView = nameof(KindleShelfFiltersView);
    public const string KindleShelfInformationView = nameof(KindleShelfInformationView);
    public const string ConfigureKindleView = nameof(ConfigureKindleView);
    /// <summary>
    /// The identifier ends in Kindle, but the value puts that suffix after the base name:
    /// BookshelfView_Kindle.
    /// </summary>
    public const string BookshelfViewKindle = "BookshelfView_Kindle";
}
