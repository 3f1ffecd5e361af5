namespace Ralmetra.Controls.Effects;

/// <summary>
/// Automation identifiers for UI tests; the values must stay stable because tests look them up by
/// number.
/// </summary>
public enum UiId
{
    NoId = 0,
    GoNextButton,
    DashboardScreenTab,
    MainMenuScreenTab,

    MainMenuScreen,
    GoToLoginButton,
    AppLoginScreen,

    /// <summary>
    /// Explicit values pin the numbering; members without one take the previous value plus one, so
    /// inserting a member in the middle shifts every later implicit number.
    /// </summary>
    SwitchToAudioButton = 7,
    LoginEntry,
    PasswordEntry,
    SignInButton,
    LoginView,

    OperatorChooseView = 12,
    GoToOperatorChooseButton,

    LogoutButton = 14,
    SynchronizeActivityIndicator,
    PositiveButton,
    GoToRegisterButton = 17,

    CatalogueScreenTab = 18,

    BookshelfScreen = 19,
    BookshelfScreenTab,

    SearchScreen = 21,
    SearchScreenTab,
    NewCollectionButton,
    ToggleKindleModeButton,
    ToggleShelfButton,
    ToggleViewTypeButton,
    ShowPublicationOptionsButton,
    PublicationsGridViewContainer,
    PublicationListViewContainer,
    KindlePublicationGridViewContainer,

    KindlePublicationListViewContainer = 31,
    CollectionGridViewContainer,
    CollectionListViewContainer,

    PublicationOptionsListContainer = 34,
    PublicationDownloadStateButton,
    PublicationOptionsView,
    ClosePublicationOptionsButton,

    RegisterView = 38,
    RegulationsView,
    RegisterButton,
    UserNameEntry,
    EmailEntry,
    OpenRegulationsButton,

    GoBackButton = 44,

    /// <summary>
    /// Implicit, so it takes 45, one more than GoBackButton.
    /// </summary>
    ReaderScreen,

    PlayerScreen = 46,

    ErrorDialog = 47,
    QuestionDialog,
    InformationDialog,
    DialogWithCheckbox,

    ForgotPasswordButton = 51,

    BrowserView = 52,
    ClosePopupButton,

    TableOfContentButton = 54,
    SettingsButton,
    SearchButton,
    BookmarkButton,
    BookPositionSlider,
    BookPositionLabel,
    LeftTextLabel,
    JumpBackButton,

    TableOfContentView = 62,
    BookmarksView,
    QuotesView,
    SwitchToReaderButton,
    JumpLeftButton,
    TogglePlayerButton,
    DownloadProgress,
    IsLoadingIndicator,
    JumpRightButton,
    ChangePlaybackSpeedButton,

    PreviousChapterButton = 72,
    NextChapterButton,

    PositionProgress = 74,

    UserStatsActionButton = 75,
    SubscriptionInfoActionButton,

    NewCollectionDialog = 77,
    CollectionNameEntry,
    CollectionNameLabel,

    CurrentPlayerPositionLabel = 80,
    PlayerLeftToPlayLabel,

    SearchResultLabel = 82,
    SearchResultListView,

    LastSyncDateLabel = 84,
    SyncButton,

    SettingsView = 86,
    AvatarView,
    PriceListButton,
    PriceListLabel,
    HelpButton,
    LegalInformationButton,
    ReportErrorButton,
    RateAppButton,
    SubscriptionButton,
    SettingsLabel,

    PriceListScreen = 96,

    AudioUpdateScreen = 97,

    RecentlySearched = 98,
    SearchResultLocalBook,
    SearchResultRemoteBook,
    SearchResultRemoteBookCover,

    CollectionOptionsView = 102,
    PublicationOptionsList,
    PublicationTitleLabel,
    PublicationAuthorLabel,
    CollectionOptionsList,

    ChooseCountryScreen = 107,
    RateAppDialog,
    ReportErrorDialog,

    UserStatsAvgReadLabel = 110,
    UserStatsAvgReadNoStatsLabel,
    UserStatsNoStatsImage,
    NoSearchResultLayout,
    ClearRecentlySearch,
    SearchInCatalogue,

    LocalResultSeeMore = 116,
    BookResultSeeMore,
    AuthorResultSeeMore,
    PublisherResultSeeMore,
    CycleResultSeeMore,
    LectorResultSeeMore,

    AuthorCollectionItem = 122,
    PublisherCollectionItem,
    CycleCollectionItem,
    LectorCollectionItem,

    CollectionEmptyListLabel = 126,
    NoPublicationsButton,

    AddToCollection = 128,
    CollectionChangeName,
    CollectionRemove,

    PublicationCover = 131,
    PublicationAddRating,
    PublicationEditRating,
    PublicationMarkAsRead,
    PublicationShare,
    PublicationRemoveFiles,
    PublicationMoveToTrash,
    PublicationOpenInCatalogue,
    PublicationRatingBar,
    PublicationRatingText,
    PublicationRatingSubmit,

    ViewerSearchEntry = 142,
    ViewerClearSearchTextButton,
    ViewerNoSearchResultsLayout,
    ViewerSearchResultsList,
    ViewerSearchResultsItemText,
    ViewerSearchResultsItemPositionInBook,
    ViewerSearchResultsBottomLayout,
    ViewerSearchResultsSearchText,
    ViewerSearchResultsPositionText,
    ViewerSearchResultsNextButton,
    ViewerSearchResultsPrevButton,

    ViewerBookmarkList = 153,

    SwipeMenuDeleteButton = 154,

    PublicationCoverView = 155,
    PublicationListViewTitle,

    CollectionCoversView = 157,
    NoCollectionsButton,
    CollectionName,
    PublicationsCount,
    NavigateToTrashButton,

    /// <summary>
    /// From here the numbers are implicit: SearchBar is 162, one after NavigateToTrashButton at
    /// 161.
    /// </summary>
    SearchBar,
    EntryClearText,

    PlayerCover,
    CoverImage,

    /// <summary>
    /// Explicit 166 agrees with the implicit run before it (CoverImage is 165); if these disagreed,
    /// two members would share a value.
    /// </summary>
    OnBoardingLayout = 166,
    OnBoardingHeader,
    OnBoardingText,

    SearchIcon = 169,
    ShareOption,

    /// <summary>
    /// Implicit, continuing after ShareOption at 170, so this is 171.
    /// </summary>
    SettingsAudiobookLeftToPlayValueLabel,
    SettingsPositionDisplayModeValueLabel,
    SettingsChapterLeftDisplayModeValueLabel,
    SettingsLanguageLabel,

    ShareByWhatsApp = 175,
    ShareByInstagram,
    ShareByFacebook,
    ShareByMessage,
    ShareByLink,
    ShareMoreOptions,

    RecommendToFriendsButton = 181,
    CopyToClipboardButton,
    InviteFriendsButton,
    HowItWorksButton,
    HowItWorksLabel,
    RecommendedToFriendsImage,
    RecommendedToFriendsDescription,
    RecommendedToFriendsShareLink,

    ViewerTopMenuView = 189,
    ViewerBottomMenuView,

    PlayerSettingsView = 191,

    NoPublicationsImage = 192,
    NoPublicationsTextView = 193,

    ReviewView = 194,
    ReviewEntry = 195,
    ReviewErrorLabel = 196,

    SkipButton = 197,
    ActionButton,

    SubscriptionInfoTitleLabel = 199,
    SubscriptionInfoDescriptionLabel = 200,
    SubscriptionInfoPanel = 201,
    UserStatsPanel = 202,

    HeaderTitleLabel = 203,
    HeaderValueLabel = 204,

    PersonalizedLabel = 205,
    LastReadLabel,

    NegativeButton = 207,
    NotDownloadedStateButton,
    InDownloadQueueStateButton,
    NotFinishedDownloadStateButton,
    ErrorStateButton,
    DownloadedStateButton,
    IgnoredStateButton,
    SelectedStateButton,

    AudioChapterTitleLabel = 215,
    AudioSizeLabel = 216,

    ToggleDownloadAllAudioButton = 217,

    BookmarkNameLabel = 218,
    BookmarkTimeLabel = 219,

    ShowCarModeButton = 220,

    CarModeContentView = 221,

    HideCarModeButton = 222,
    SleepModeImage = 223,
    AudiobookTitleLabel = 224,
    ChapterTitleLabel = 225,

    RateOnBoarding = 226,

    QuoteContentLabel = 227,
    QuoteTimeLabel = 228,
    QuoteColorCircle = 229,
    QuoteUpdateButton = 230,
    QuoteCopyButton = 231,
    QuoteToggleButton = 232,
    ShowQuoteColorsButton = 233,

    GreenQuoteButton = 234,
    OrangeQuoteButton = 235,
    RedQuoteButton = 236,
    PurpleQuoteButton = 237,
    BlueQuoteButton = 238,

    SettingsHyphenationLabel = 239,

    ActionInProgressIndicator = 240,

    SettingsHyphenationSwitch = 241,

    SettingsThemeValueLabel = 242,
    ChangeThemeView = 243,

    CatalogueHeaderLabel = 244,

    ChooseCountryDialog = 245,

    ChosenCountryLabel = 246,
    ChoosePolandLabel,
    ChooseGermanyLabel,
    CancelButton,

    /// <summary>
    /// From ChosenCountryLabel at 246 onward every value is implicit, so members should only be
    /// added at the end of this list.
    /// </summary>
    SharingView,

    AppVersionLabel,

    SendMessageButton,

    SettingsScrollLayout,
    SendDeviceReportButton,
    ShowShelfFiltersButton,
    ShowKindleShelfFiltersButton,
    ShowKindleShelfInformationButton,
    ShelfFiltersPopup,
    SearchShowPublicationOptionsButton,
    QuoteTappableView,
    CloseCollectionOptionsButton,
    OptionsButton,

    CollectionCover,
    CollectionChangeNameLabel,
    SaveButton,
    CollectionChangeNameView,
    PublicationChooseView,
    KindleErrorStateButton,
    KindleNotSelectedStateButton,
    KindleSelectedStateButton,
    KindlePublicationDownloadStateButton,
    ReaderSettings,
    LegalInfoView,
    OpenDeleteAccountViewButton,

    DeleteAccountView,
    DeleteAccountHeader,
    ContactBok,
    DeleteAccountLegalInfo,

    PasswordActionDialog,
    ChoosePresentationModeView,
    CloseChoosePresentationModeButton,
    ChooseReadModeButton,
    ChooseAudioModeButton,
    CatalogueInfoButton,
    SettingsKindleSyncLabel,
    ConfigureKindleStepDescription,
    ConnectKindleInformationView,
    ConnectKindleInformationImage,
    ConnectKindleViewTitle,
    ConnectKindleViewConnectUsbOtgMessage,
    ConnectKindleViewFindOutMore,
    ConnectKindleViewDeviceNotFoundView,
    ConnectKindleViewDeviceNotFoundTitle,
    ConnectKindleViewDeviceNotFoundMessage,
    AddKindleDeviceView,
    AddKindleDeviceViewTitle,
    AddKindleDeviceViewMessage,
    RetryButton,
    KindleShelfFiltersPopup,
    LastReadList,
    PersonalizedList,
    PlayerTocTabBar,

    CarModeChapterTitleLabel,
    CarModeAudiobookTitleLabel,
    CarModeSleepModeImage,
    CarModeGoBackButton,
    CarModeTogglePlayerButton,
    TableOfContentList,

    BookshelfSwitchItem,
    /// <summary>
    /// New identifiers belong after this member, so existing numbers do not change.
    /// </summary>
    DashboardTabBar
}
