#pragma warning disable 1591

namespace Ralmetra {
	
	
	public partial class Resource {
		
		public partial class Id {
			
			// aapt resource value: 2131427388
			public const int ALT = 2131427388;
			
			// aapt resource value: 2131427579
			public const int AbonamentRenewMethodCaption = 2131427579;
			
			// aapt resource value: 2131427616
			public const int AbonamentSyncProgressBar = 2131427616;
			
			// aapt resource value: 2131427617
			public const int AbonamentSyncProgressCaption = 2131427617;
			
			// aapt resource value: 2131427930
			public const int AcceptBookMole = 2131427930;
			
			// aapt resource value: 2131427731
			public const int AcceptButton = 2131427731;
			
			// aapt resource value: 2131427880
			public const int AcceptBuyTerms = 2131427880;
			
			// aapt resource value: 2131427928
			public const int AcceptLegal = 2131427928;
			
			// aapt resource value: 2131427929
			public const int AcceptNewsletter = 2131427929;
			
			// aapt resource value: 2131427781
			public const int AcceptTerms = 2131427781;
			
			// aapt resource value: 2131427789
			public const int AcceptTokenButton = 2131427789;
			
			// aapt resource value: 2131427910
			public const int ActionIcon = 2131427910;
			
			// aapt resource value: 2131428024
			public const int AddBookmarkButton = 2131428024;
			
			// aapt resource value: 2131427625
			public const int AdultQuestion = 2131427625;
			
			// aapt resource value: 2131427903
			public const int AppVersion = 2131427903;
			
			// aapt resource value: 2131427492
			public const int AudioFragmentLayoutContainer = 2131427492;
			
			// aapt resource value: 2131427495
			public const int AudioFragmentLector = 2131427495;
			
			// aapt resource value: 2131427500
			public const int AudioFragmentToggle = 2131427500;
			
			// aapt resource value: 2131427499
			public const int AudioFragmentToggleLayout = 2131427499;
			
			// aapt resource value: 2131427700
			public const int AudioItemImageView = 2131427700;
			
			// aapt resource value: 2131427493
			public const int AudioLectorLayout = 2131427493;
			
			// aapt resource value: 2131428036
			public const int AudioPositionSeekBar = 2131428036;
			
			// aapt resource value: 2131427819
			public const int AudioPublisher = 2131427819;
			
			// aapt resource value: 2131427818
			public const int AudioPublisherLayout = 2131427818;
			
			// aapt resource value: 2131427497
			public const int AudioTime = 2131427497;
			
			// aapt resource value: 2131427496
			public const int AudioTimeLayout = 2131427496;
			
			// aapt resource value: 2131427837
			public const int AudioTypeImageView = 2131427837;
			
			// aapt resource value: 2131427491
			public const int AudioUpdateContainer = 2131427491;
			
			// aapt resource value: 2131427839
			public const int AudiobookInSubscriptionWithoutLimit = 2131427839;
			
			// aapt resource value: 2131427836
			public const int AudiobookSymbols = 2131427836;
			
			// aapt resource value: 2131427838
			public const int AudiobookTitle = 2131427838;
			
			// aapt resource value: 2131427610
			public const int AvailabilityButton = 2131427610;
			
			// aapt resource value: 2131427611
			public const int AvailabilityButtonCaption1 = 2131427611;
			
			// aapt resource value: 2131427612
			public const int AvailabilityButtonCaption2 = 2131427612;
			
			// aapt resource value: 2131427484
			public const int BackButton = 2131427484;
			
			// aapt resource value: 2131428065
			public const int BoldCaption = 2131428065;
			
			// aapt resource value: 2131427921
			public const int BoldTextLine = 2131427921;
			
			// aapt resource value: 2131427643
			public const int BookListItemProgressBar = 2131427643;
			
			// aapt resource value: 2131427865
			public const int BookPositionPage = 2131427865;
			
			// aapt resource value: 2131427867
			public const int BookPositionTillChapterEnd = 2131427867;
			
			// aapt resource value: 2131428095
			public const int BookProgress = 2131428095;
			
			// aapt resource value: 2131427841
			public const int BookRoot = 2131427841;
			
			// aapt resource value: 2131427649
			public const int BookTitle = 2131427649;
			
			// aapt resource value: 2131427543
			public const int BottomTabs = 2131427543;
			
			// aapt resource value: 2131427668
			public const int Button = 2131427668;
			
			// aapt resource value: 2131428080
			public const int ButtonImgZoomClose = 2131428080;
			
			// aapt resource value: 2131427590
			public const int Buy = 2131427590;
			
			// aapt resource value: 2131427801
			public const int BuyButton = 2131427801;
			
			// aapt resource value: 2131427799
			public const int BuyButtonsLayout = 2131427799;
			
			// aapt resource value: 2131427601
			public const int BuyPages = 2131427601;
			
			// aapt resource value: 2131427602
			public const int BuyPagesCaption1 = 2131427602;
			
			// aapt resource value: 2131427603
			public const int BuyPagesCaption2 = 2131427603;
			
			// aapt resource value: 2131427597
			public const int BuyPlay = 2131427597;
			
			// aapt resource value: 2131427895
			public const int BuyWordsTalvoZoButton = 2131427895;
			
			// aapt resource value: 2131427896
			public const int BuyWordsTalvoZoButtonCaption1 = 2131427896;
			
			// aapt resource value: 2131427897
			public const int BuyWordsTalvoZoButtonCaption2 = 2131427897;
			
			// aapt resource value: 2131427389
			public const int CTRL = 2131427389;
			
			// aapt resource value: 2131427965
			public const int CancelButton = 2131427965;
			
			// aapt resource value: 2131427726
			public const int CannotDownloadCategoriesCaption = 2131427726;
			
			// aapt resource value: 2131427769
			public const int CannotDownloadItemsCaption = 2131427769;
			
			// aapt resource value: 2131427722
			public const int CatalogueCategoriesLayout = 2131427722;
			
			// aapt resource value: 2131427687
			public const int CatalogueItemProgressBar = 2131427687;
			
			// aapt resource value: 2131427672
			public const int CatalogueMainLayout = 2131427672;
			
			// aapt resource value: 2131427705
			public const int CatalogueNoItems = 2131427705;
			
			// aapt resource value: 2131427710
			public const int CategoriesButton = 2131427710;
			
			// aapt resource value: 2131427821
			public const int Category = 2131427821;
			
			// aapt resource value: 2131427545
			public const int CategoryListFragment = 2131427545;
			
			// aapt resource value: 2131427675
			public const int CategoryName = 2131427675;
			
			// aapt resource value: 2131427909
			public const int CenterDiv = 2131427909;
			
			// aapt resource value: 2131427898
			public const int ChangePasswordButton = 2131427898;
			
			// aapt resource value: 2131428045
			public const int ChapterTitle = 2131428045;
			
			// aapt resource value: 2131427671
			public const int CheckBox = 2131427671;
			
			// aapt resource value: 2131427729
			public const int ChooseCountryTopBar = 2131427729;
			
			// aapt resource value: 2131427960
			public const int Clock = 2131427960;
			
			// aapt resource value: 2131428055
			public const int Clock_Value = 2131428055;
			
			// aapt resource value: 2131428052
			public const int CloseButton = 2131428052;
			
			// aapt resource value: 2131427717
			public const int CloseSearchButton = 2131427717;
			
			// aapt resource value: 2131427906
			public const int CollectionCover = 2131427906;
			
			// aapt resource value: 2131427922
			public const int CollectionNameEdit = 2131427922;
			
			// aapt resource value: 2131427905
			public const int CollectionTop = 2131427905;
			
			// aapt resource value: 2131427812
			public const int CommonPublisherLayout = 2131427812;
			
			// aapt resource value: 2131427645
			public const int Content = 2131427645;
			
			// aapt resource value: 2131427487
			public const int ContentLayout = 2131427487;
			
			// aapt resource value: 2131427858
			public const int ContentText = 2131427858;
			
			// aapt resource value: 2131427580
			public const int Continuation = 2131427580;
			
			// aapt resource value: 2131427911
			public const int Count = 2131427911;
			
			// aapt resource value: 2131427730
			public const int CountriesSpinner = 2131427730;
			
			// aapt resource value: 2131427686
			public const int Cover = 2131427686;
			
			// aapt resource value: 2131427916
			public const int CoverContainer = 2131427916;
			
			// aapt resource value: 2131427685
			public const int CoverLayout = 2131427685;
			
			// aapt resource value: 2131427904
			public const int CoverShadow = 2131427904;
			
			// aapt resource value: 2131427927
			public const int CreateAccount = 2131427927;
			
			// aapt resource value: 2131427732
			public const int CreateAccountPromptTopBar = 2131427732;
			
			// aapt resource value: 2131427575
			public const int CurrentPacket = 2131427575;
			
			// aapt resource value: 2131427605
			public const int CurrentPacketExpired = 2131427605;
			
			// aapt resource value: 2131427950
			public const int DailyCaption = 2131427950;
			
			// aapt resource value: 2131427646
			public const int Date = 2131427646;
			
			// aapt resource value: 2131427578
			public const int DaysCaption = 2131427578;
			
			// aapt resource value: 2131427577
			public const int DaysPlus = 2131427577;
			
			// aapt resource value: 2131427648
			public const int DeleteButton = 2131427648;
			
			// aapt resource value: 2131427669
			public const int Description = 2131427669;
			
			// aapt resource value: 2131427529
			public const int DialogPermissionLine1 = 2131427529;
			
			// aapt resource value: 2131427530
			public const int DialogPermissionLine2 = 2131427530;
			
			// aapt resource value: 2131427531
			public const int DialogPermissionLine3 = 2131427531;
			
			// aapt resource value: 2131427532
			public const int DialogPermissionLine4 = 2131427532;
			
			// aapt resource value: 2131427537
			public const int DialogSynchrobooksLine1 = 2131427537;
			
			// aapt resource value: 2131427538
			public const int DialogSynchrobooksLine2 = 2131427538;
			
			// aapt resource value: 2131427539
			public const int DialogSynchrobooksLine3 = 2131427539;
			
			// aapt resource value: 2131427540
			public const int DialogSynchrobooksLine4 = 2131427540;
			
			// aapt resource value: 2131427541
			public const int DialogSynchrobooksLine5 = 2131427541;
			
			// aapt resource value: 2131427534
			public const int DialogWelcomeLine1 = 2131427534;
			
			// aapt resource value: 2131427535
			public const int DialogWelcomeLine2 = 2131427535;
			
			// aapt resource value: 2131427536
			public const int DialogWelcomeLine3 = 2131427536;
			
			// aapt resource value: 2131427600
			public const int DisableDevice = 2131427600;
			
			// aapt resource value: 2131427485
			public const int DownloadAllButton = 2131427485;
			
			// aapt resource value: 2131427702
			public const int DownloadButton = 2131427702;
			
			// aapt resource value: 2131427725
			public const int DownloadError = 2131427725;
			
			// aapt resource value: 2131427833
			public const int DownloadFragmentButton = 2131427833;
			
			// aapt resource value: 2131427835
			public const int DownloadFragmentProgress = 2131427835;
			
			// aapt resource value: 2131427693
			public const int DownloadProgress = 2131427693;
			
			// aapt resource value: 2131427826
			public const int EbookFragmentLayoutContainer = 2131427826;
			
			// aapt resource value: 2131427828
			public const int EbookIcon = 2131427828;
			
			// aapt resource value: 2131427699
			public const int EbookItemImageView = 2131427699;
			
			// aapt resource value: 2131427829
			public const int EbookLabel = 2131427829;
			
			// aapt resource value: 2131427816
			public const int EbookPublisher = 2131427816;
			
			// aapt resource value: 2131427815
			public const int EbookPublisherLayout = 2131427815;
			
			// aapt resource value: 2131427827
			public const int EbookSymbols = 2131427827;
			
			// aapt resource value: 2131427914
			public const int Edit = 2131427914;
			
			// aapt resource value: 2131427925
			public const int EditButton = 2131427925;
			
			// aapt resource value: 2131427787
			public const int EnterTokenLabel = 2131427787;
			
			// aapt resource value: 2131427855
			public const int EpubView = 2131427855;
			
			// aapt resource value: 2131428074
			public const int EpubViewContainer = 2131428074;
			
			// aapt resource value: 2131427599
			public const int ErrorDesc = 2131427599;
			
			// aapt resource value: 2131427790
			public const int ErrorLayout = 2131427790;
			
			// aapt resource value: 2131427791
			public const int ErrorText = 2131427791;
			
			// aapt resource value: 2131427678
			public const int ExpandedSearchButton = 2131427678;
			
			// aapt resource value: 2131427390
			public const int FUNCTION = 2131427390;
			
			// aapt resource value: 2131428044
			public const int FastForwardButton = 2131428044;
			
			// aapt resource value: 2131428039
			public const int FastRewindButton = 2131428039;
			
			// aapt resource value: 2131427919
			public const int FilterButtons = 2131427919;
			
			// aapt resource value: 2131428056
			public const int FontItem = 2131428056;
			
			// aapt resource value: 2131427759
			public const int ForgotPassword = 2131427759;
			
			// aapt resource value: 2131427676
			public const int FormatFilterButton = 2131427676;
			
			// aapt resource value: 2131427917
			public const int Formats = 2131427917;
			
			// aapt resource value: 2131428077
			public const int FragmentRoot = 2131428077;
			
			// aapt resource value: 2131427688
			public const int FragmentSash = 2131427688;
			
			// aapt resource value: 2131427689
			public const int FragmentSashCaption = 2131427689;
			
			// aapt resource value: 2131427647
			public const int GotoButton = 2131427647;
			
			// aapt resource value: 2131427733
			public const int Header = 2131427733;
			
			// aapt resource value: 2131427527
			public const int HowToAudiobookLine1 = 2131427527;
			
			// aapt resource value: 2131427528
			public const int HowToAudiobookLine2 = 2131427528;
			
			// aapt resource value: 2131427644
			public const int Icon = 2131427644;
			
			// aapt resource value: 2131428050
			public const int Image = 2131428050;
			
			// aapt resource value: 2131428071
			public const int ImageButton = 2131428071;
			
			// aapt resource value: 2131427642
			public const int ImageCover = 2131427642;
			
			// aapt resource value: 2131427857
			public const int ImageZoom = 2131427857;
			
			// aapt resource value: 2131428068
			public const int Index_Child = 2131428068;
			
			// aapt resource value: 2131428067
			public const int Index_LineSec = 2131428067;
			
			// aapt resource value: 2131428069
			public const int Index_LineSepSec = 2131428069;
			
			// aapt resource value: 2131427504
			public const int Index_Section = 2131427504;
			
			// aapt resource value: 2131427641
			public const int ItemContent = 2131427641;
			
			// aapt resource value: 2131427792
			public const int Items = 2131427792;
			
			// aapt resource value: 2131428025
			public const int JumpBackButton = 2131428025;
			
			// aapt resource value: 2131428040
			public const int JumpLeftButton = 2131428040;
			
			// aapt resource value: 2131428043
			public const int JumpRightButton = 2131428043;
			
			// aapt resource value: 2131428075
			public const int LastLineCorrector = 2131428075;
			
			// aapt resource value: 2131427523
			public const int LaunchAppStoreButton = 2131427523;
			
			// aapt resource value: 2131427525
			public const int LaunchRalmetraWebsite = 2131427525;
			
			// aapt resource value: 2131427709
			public const int LayoutMain = 2131427709;
			
			// aapt resource value: 2131427714
			public const int LayoutSearchExpanded = 2131427714;
			
			// aapt resource value: 2131427494
			public const int LectorCaption = 2131427494;
			
			// aapt resource value: 2131427432
			public const int Left = 2131427432;
			
			// aapt resource value: 2131427883
			public const int RalmetraTerms = 2131427883;
			
			// aapt resource value: 2131427607
			public const int LibraryLock = 2131427607;
			
			// aapt resource value: 2131427670
			public const int ListView = 2131427670;
			
			// aapt resource value: 2131427783
			public const int LoadingLayout = 2131427783;
			
			// aapt resource value: 2131427544
			public const int LoadingPanel = 2131427544;
			
			// aapt resource value: 2131427893
			public const int LoggedAs = 2131427893;
			
			// aapt resource value: 2131427745
			public const int LogimCommunicateCaption = 2131427745;
			
			// aapt resource value: 2131427746
			public const int LoginBox = 2131427746;
			
			// aapt resource value: 2131427747
			public const int LoginBoxHint = 2131427747;
			
			// aapt resource value: 2131427751
			public const int LoginButton = 2131427751;
			
			// aapt resource value: 2131427750
			public const int LoginCancelButton = 2131427750;
			
			// aapt resource value: 2131427760
			public const int LoginDesc1Caption = 2131427760;
			
			// aapt resource value: 2131427761
			public const int LoginDesc2Caption = 2131427761;
			
			// aapt resource value: 2131427892
			public const int LoginLayout = 2131427892;
			
			// aapt resource value: 2131427901
			public const int LoginWithRalmetraButton = 2131427901;
			
			// aapt resource value: 2131427899
			public const int LoginWithTalvoZoButton = 2131427899;
			
			// aapt resource value: 2131427711
			public const int Logo = 2131427711;
			
			// aapt resource value: 2131427900
			public const int LogoutButton = 2131427900;
			
			// aapt resource value: 2131427391
			public const int META = 2131427391;
			
			// aapt resource value: 2131427851
			public const int MarginBottom = 2131427851;
			
			// aapt resource value: 2131427853
			public const int MarginLeft = 2131427853;
			
			// aapt resource value: 2131427854
			public const int MarginRight = 2131427854;
			
			// aapt resource value: 2131427850
			public const int MarginTop = 2131427850;
			
			// aapt resource value: 2131427915
			public const int MarkAsRead = 2131427915;
			
			// aapt resource value: 2131428049
			public const int Message = 2131428049;
			
			// aapt resource value: 2131428051
			public const int Message2 = 2131428051;
			
			// aapt resource value: 2131427522
			public const int MessageLine1 = 2131427522;
			
			// aapt resource value: 2131427524
			public const int MessageLine2 = 2131427524;
			
			// aapt resource value: 2131427526
			public const int MessageLine3 = 2131427526;
			
			// aapt resource value: 2131427949
			public const int MinCaption = 2131427949;
			
			// aapt resource value: 2131427800
			public const int MoleClubSpecialOffer = 2131427800;
			
			// aapt resource value: 2131427614
			public const int NeedSync = 2131427614;
			
			// aapt resource value: 2131428053
			public const int NextButton = 2131428053;
			
			// aapt resource value: 2131427768
			public const int NoItems = 2131427768;
			
			// aapt resource value: 2131427774
			public const int NotepadListView = 2131427774;
			
			// aapt resource value: 2131427773
			public const int NotepadSwitchButtons = 2131427773;
			
			// aapt resource value: 2131427807
			public const int OwnButtonsLayout = 2131427807;
			
			// aapt resource value: 2131427606
			public const int PackageValid = 2131427606;
			
			// aapt resource value: 2131427576
			public const int PacketDays = 2131427576;
			
			// aapt resource value: 2131428048
			public const int Page = 2131428048;
			
			// aapt resource value: 2131427831
			public const int PageCount = 2131427831;
			
			// aapt resource value: 2131427830
			public const int PageCountLayout = 2131427830;
			
			// aapt resource value: 2131427748
			public const int PasswordBox = 2131427748;
			
			// aapt resource value: 2131427749
			public const int PasswordBoxHint = 2131427749;
			
			// aapt resource value: 2131427875
			public const int PaymentMethod = 2131427875;
			
			// aapt resource value: 2131427953
			public const int PerMinuteCaption = 2131427953;
			
			// aapt resource value: 2131427780
			public const int PhoneNumberEdit = 2131427780;
			
			// aapt resource value: 2131427912
			public const int Picked = 2131427912;
			
			// aapt resource value: 2131427754
			public const int PlayLoginButton = 2131427754;
			
			// aapt resource value: 2131427755
			public const int PlayLoginButtonCaption = 2131427755;
			
			// aapt resource value: 2131428034
			public const int PlayNextButton = 2131428034;
			
			// aapt resource value: 2131428033
			public const int PlayPrevButton = 2131428033;
			
			// aapt resource value: 2131427627
			public const int PlaybackOptionsTextViewCaption = 2131427627;
			
			// aapt resource value: 2131427756
			public const int PlusLoginButton = 2131427756;
			
			// aapt resource value: 2131427757
			public const int PlusLoginButtonCaption1 = 2131427757;
			
			// aapt resource value: 2131427758
			public const int PlusLoginButtonCaption2 = 2131427758;
			
			// aapt resource value: 2131427888
			public const int Position = 2131427888;
			
			// aapt resource value: 2131427872
			public const int Price = 2131427872;
			
			// aapt resource value: 2131427873
			public const int PriceAfterDiscount = 2131427873;
			
			// aapt resource value: 2131427871
			public const int PriceLabel = 2131427871;
			
			// aapt resource value: 2131427820
			public const int ProductAudioPublisher = 2131427820;
			
			// aapt resource value: 2131427498
			public const int ProductAudioTime = 2131427498;
			
			// aapt resource value: 2131427697
			public const int ProductAuthor = 2131427697;
			
			// aapt resource value: 2131427698
			public const int ProductCategory = 2131427698;
			
			// aapt resource value: 2131427797
			public const int ProductCover = 2131427797;
			
			// aapt resource value: 2131427795
			public const int ProductDescription = 2131427795;
			
			// aapt resource value: 2131427817
			public const int ProductEbookPublisher = 2131427817;
			
			// aapt resource value: 2131427695
			public const int ProductPadding = 2131427695;
			
			// aapt resource value: 2131427832
			public const int ProductPageCount = 2131427832;
			
			// aapt resource value: 2131427798
			public const int ProductPageProgressBar = 2131427798;
			
			// aapt resource value: 2131427703
			public const int ProductPrice = 2131427703;
			
			// aapt resource value: 2131427814
			public const int ProductPublisher = 2131427814;
			
			// aapt resource value: 2131427696
			public const int ProductTitle = 2131427696;
			
			// aapt resource value: 2131427793
			public const int ProductTopBar = 2131427793;
			
			// aapt resource value: 2131427784
			public const int Progress = 2131427784;
			
			// aapt resource value: 2131427778
			public const int ProgressBar = 2131427778;
			
			// aapt resource value: 2131427785
			public const int ProgressLabel = 2131427785;
			
			// aapt resource value: 2131427777
			public const int ProgressLayout = 2131427777;
			
			// aapt resource value: 2131427779
			public const int ProgressText = 2131427779;
			
			// aapt resource value: 2131427609
			public const int Prolongation = 2131427609;
			
			// aapt resource value: 2131427727
			public const int PromptCaption = 2131427727;
			
			// aapt resource value: 2131427813
			public const int Publisher = 2131427813;
			
			// aapt resource value: 2131427886
			public const int Q = 2131427886;
			
			// aapt resource value: 2131427887
			public const int Quote = 2131427887;
			
			// aapt resource value: 2131427966
			public const int RateButton = 2131427966;
			
			// aapt resource value: 2131427961
			public const int RatedItemImage = 2131427961;
			
			// aapt resource value: 2131427963
			public const int RatingBar = 2131427963;
			
			// aapt resource value: 2131427701
			public const int ReadButton = 2131427701;
			
			// aapt resource value: 2131427804
			public const int ReadForFree30Button = 2131427804;
			
			// aapt resource value: 2131427806
			public const int ReadForFree30ButtonMonthForFree = 2131427806;
			
			// aapt resource value: 2131427805
			public const int ReadForFree30ButtonTryForPeriod = 2131427805;
			
			// aapt resource value: 2131427802
			public const int ReadForFreeButton = 2131427802;
			
			// aapt resource value: 2131427834
			public const int ReadFragmentButton = 2131427834;
			
			// aapt resource value: 2131428081
			public const int ReadMarkBarContainer = 2131428081;
			
			// aapt resource value: 2131428057
			public const int ReadPopup_All = 2131428057;
			
			// aapt resource value: 2131428064
			public const int ReadPopup_FontBold = 2131428064;
			
			// aapt resource value: 2131428063
			public const int ReadPopup_FontBoldContainer = 2131428063;
			
			// aapt resource value: 2131428066
			public const int ReadPopup_FontList = 2131428066;
			
			// aapt resource value: 2131428062
			public const int ReadPopup_FontSettings = 2131428062;
			
			// aapt resource value: 2131428089
			public const int ReadSearchBarContainer = 2131428089;
			
			// aapt resource value: 2131427859
			public const int ReadSeekBarContainer = 2131427859;
			
			// aapt resource value: 2131428101
			public const int Read_AddBookmark = 2131428101;
			
			// aapt resource value: 2131428061
			public const int Read_Advanced = 2131428061;
			
			// aapt resource value: 2131427862
			public const int Read_Autor = 2131427862;
			
			// aapt resource value: 2131427844
			public const int Read_BackButton = 2131427844;
			
			// aapt resource value: 2131428087
			public const int Read_BeginSearchButton = 2131428087;
			
			// aapt resource value: 2131427864
			public const int Read_Bottom = 2131427864;
			
			// aapt resource value: 2131428060
			public const int Read_Font = 2131428060;
			
			// aapt resource value: 2131428059
			public const int Read_FontBig = 2131428059;
			
			// aapt resource value: 2131427847
			public const int Read_FontButton = 2131427847;
			
			// aapt resource value: 2131428058
			public const int Read_FontSmall = 2131428058;
			
			// aapt resource value: 2131428094
			public const int Read_GoBackButton = 2131428094;
			
			// aapt resource value: 2131427489
			public const int Read_Index = 2131427489;
			
			// aapt resource value: 2131427845
			public const int Read_ListButton = 2131427845;
			
			// aapt resource value: 2131428083
			public const int Read_MarkBarApplyButton = 2131428083;
			
			// aapt resource value: 2131428082
			public const int Read_MarkBarBackButton = 2131428082;
			
			// aapt resource value: 2131428085
			public const int Read_SearchBackButton = 2131428085;
			
			// aapt resource value: 2131428090
			public const int Read_SearchBarBackButton = 2131428090;
			
			// aapt resource value: 2131428093
			public const int Read_SearchBarFwdButton = 2131428093;
			
			// aapt resource value: 2131428092
			public const int Read_SearchBarPhrase = 2131428092;
			
			// aapt resource value: 2131428091
			public const int Read_SearchBarPrevButton = 2131428091;
			
			// aapt resource value: 2131428102
			public const int Read_SearchButton = 2131428102;
			
			// aapt resource value: 2131428086
			public const int Read_SearchQuery = 2131428086;
			
			// aapt resource value: 2131428088
			public const int Read_SearchResults = 2131428088;
			
			// aapt resource value: 2131427866
			public const int Read_Section = 2131427866;
			
			// aapt resource value: 2131427861
			public const int Read_SeekBar = 2131427861;
			
			// aapt resource value: 2131428096
			public const int Read_SeekBarContainer = 2131428096;
			
			// aapt resource value: 2131427860
			public const int Read_SeekBar_Bg = 2131427860;
			
			// aapt resource value: 2131427848
			public const int Read_SettingsButton = 2131427848;
			
			// aapt resource value: 2131428100
			public const int Read_SwitchPresentationMode = 2131428100;
			
			// aapt resource value: 2131427842
			public const int Read_Title = 2131427842;
			
			// aapt resource value: 2131428097
			public const int Read_TocBackButton = 2131428097;
			
			// aapt resource value: 2131427490
			public const int Read_Toc_NoItems = 2131427490;
			
			// aapt resource value: 2131427843
			public const int Read_Top = 2131427843;
			
			// aapt resource value: 2131428099
			public const int Read_TopBar = 2131428099;
			
			// aapt resource value: 2131427682
			public const int RecyclerView = 2131427682;
			
			// aapt resource value: 2131427868
			public const int RefreshButton = 2131427868;
			
			// aapt resource value: 2131427920
			public const int RegularTextLine = 2131427920;
			
			// aapt resource value: 2131427894
			public const int RemainingPages = 2131427894;
			
			// aapt resource value: 2131428054
			public const int RemindLaterButton = 2131428054;
			
			// aapt resource value: 2131427913
			public const int Remove = 2131427913;
			
			// aapt resource value: 2131427881
			public const int RetailBuyTerms = 2131427881;
			
			// aapt resource value: 2131427704
			public const int RetryButton = 2131427704;
			
			// aapt resource value: 2131427433
			public const int Right = 2131427433;
			
			// aapt resource value: 2131427690
			public const int RightButtonContainer = 2131427690;
			
			// aapt resource value: 2131427694
			public const int RightButtonsPadding = 2131427694;
			
			// aapt resource value: 2131427392
			public const int SHIFT = 2131427392;
			
			// aapt resource value: 2131427393
			public const int SYM = 2131427393;
			
			// aapt resource value: 2131427712
			public const int SearchButton = 2131427712;
			
			// aapt resource value: 2131427715
			public const int SearchEditText = 2131427715;
			
			// aapt resource value: 2131427679
			public const int SearchPhraseCaption = 2131427679;
			
			// aapt resource value: 2131427677
			public const int SearchResult = 2131427677;
			
			// aapt resource value: 2131427885
			public const int SearchResultsNoItems = 2131427885;
			
			// aapt resource value: 2131427884
			public const int SearchResultsProgress = 2131427884;
			
			// aapt resource value: 2131427716
			public const int SearchStartButton = 2131427716;
			
			// aapt resource value: 2131427680
			public const int SearchText = 2131427680;
			
			// aapt resource value: 2131428084
			public const int SearchTopBar = 2131428084;
			
			// aapt resource value: 2131428076
			public const int SelectionOverlay = 2131428076;
			
			// aapt resource value: 2131427651
			public const int SettingsAlignmentCaption = 2131427651;
			
			// aapt resource value: 2131427650
			public const int SettingsBookCaption = 2131427650;
			
			// aapt resource value: 2131427713
			public const int SettingsButton = 2131427713;
			
			// aapt resource value: 2131427622
			public const int SettingsCountryCaption = 2131427622;
			
			// aapt resource value: 2131427624
			public const int SettingsCountryChange = 2131427624;
			
			// aapt resource value: 2131427621
			public const int SettingsCountryLayout = 2131427621;
			
			// aapt resource value: 2131427623
			public const int SettingsCountryName = 2131427623;
			
			// aapt resource value: 2131427634
			public const int SettingsDownloadWhenWifiCaption = 2131427634;
			
			// aapt resource value: 2131427653
			public const int SettingsFontSizeCaption = 2131427653;
			
			// aapt resource value: 2131427655
			public const int SettingsLineSpacingCaption = 2131427655;
			
			// aapt resource value: 2131427657
			public const int SettingsMarginsCaption = 2131427657;
			
			// aapt resource value: 2131427891
			public const int SettingsPager = 2131427891;
			
			// aapt resource value: 2131427632
			public const int SettingsPlaybackSpeedCaption = 2131427632;
			
			// aapt resource value: 2131427666
			public const int SettingsShelfAsListCaption = 2131427666;
			
			// aapt resource value: 2131427665
			public const int SettingsShelvesCaption = 2131427665;
			
			// aapt resource value: 2131427659
			public const int SettingsShowTimeTillChapterEndCaption = 2131427659;
			
			// aapt resource value: 2131427639
			public const int SettingsSleepModeSliderCaption = 2131427639;
			
			// aapt resource value: 2131427637
			public const int SettingsSleepModeSwitchCaption = 2131427637;
			
			// aapt resource value: 2131427890
			public const int SettingsSwitchButtons = 2131427890;
			
			// aapt resource value: 2131427619
			public const int SettingsSynchronizeBgCaption = 2131427619;
			
			// aapt resource value: 2131427618
			public const int SettingsSynchronizeCaption = 2131427618;
			
			// aapt resource value: 2131427630
			public const int SettingsTimeSkipBackCaption = 2131427630;
			
			// aapt resource value: 2131427628
			public const int SettingsTimeSkipForwardCaption = 2131427628;
			
			// aapt resource value: 2131427889
			public const int SettingsTopBar = 2131427889;
			
			// aapt resource value: 2131427652
			public const int Settings_Align = 2131427652;
			
			// aapt resource value: 2131427633
			public const int Settings_AudioSpeed = 2131427633;
			
			// aapt resource value: 2131427635
			public const int Settings_DownloadWhenWifi = 2131427635;
			
			// aapt resource value: 2131427661
			public const int Settings_EinkFullRefresh = 2131427661;
			
			// aapt resource value: 2131427656
			public const int Settings_LineSpacing = 2131427656;
			
			// aapt resource value: 2131427658
			public const int Settings_Margins = 2131427658;
			
			// aapt resource value: 2131427664
			public const int Settings_OneHandPageChange = 2131427664;
			
			// aapt resource value: 2131427663
			public const int Settings_OneHandPageChangeDesc = 2131427663;
			
			// aapt resource value: 2131427662
			public const int Settings_OpenBookOnAppStart = 2131427662;
			
			// aapt resource value: 2131427667
			public const int Settings_ShelfAsList = 2131427667;
			
			// aapt resource value: 2131427660
			public const int Settings_ShowTimeTillChapterEnd = 2131427660;
			
			// aapt resource value: 2131427631
			public const int Settings_SkipBack = 2131427631;
			
			// aapt resource value: 2131427629
			public const int Settings_SkipForward = 2131427629;
			
			// aapt resource value: 2131427640
			public const int Settings_SleepModeSlider = 2131427640;
			
			// aapt resource value: 2131427638
			public const int Settings_SleepModeSwitch = 2131427638;
			
			// aapt resource value: 2131427620
			public const int Settings_Synchronize = 2131427620;
			
			// aapt resource value: 2131427654
			public const int Settings_TextSize = 2131427654;
			
			// aapt resource value: 2131427907
			public const int ShelfItemProgressBar = 2131427907;
			
			// aapt resource value: 2131427924
			public const int ShelfListView = 2131427924;
			
			// aapt resource value: 2131427923
			public const int ShelfView = 2131427923;
			
			// aapt resource value: 2131427882
			public const int ShowMoreButton = 2131427882;
			
			// aapt resource value: 2131427762
			public const int SignUpButton = 2131427762;
			
			// aapt resource value: 2131427935
			public const int SignUpEmailCaption = 2131427935;
			
			// aapt resource value: 2131427932
			public const int SignUpEmailPolicyMsgCaption = 2131427932;
			
			// aapt resource value: 2131427931
			public const int SignUpEmailSendMsgCaption = 2131427931;
			
			// aapt resource value: 2131427933
			public const int SignUpLoginCaption = 2131427933;
			
			// aapt resource value: 2131427937
			public const int SignUpPasswordCaption = 2131427937;
			
			// aapt resource value: 2131427939
			public const int SignUpRePasswordCaption = 2131427939;
			
			// aapt resource value: 2131427942
			public const int SignUpSafeConnectionCaption = 2131427942;
			
			// aapt resource value: 2131427941
			public const int SignUpSafeDataCaption = 2131427941;
			
			// aapt resource value: 2131427926
			public const int SignUpTitleCaption = 2131427926;
			
			// aapt resource value: 2131427775
			public const int SignUpTopBar = 2131427775;
			
			// aapt resource value: 2131428028
			public const int SleepModeAnchor = 2131428028;
			
			// aapt resource value: 2131428027
			public const int SleepModeBackground = 2131428027;
			
			// aapt resource value: 2131428029
			public const int SleepModeButton = 2131428029;
			
			// aapt resource value: 2131427636
			public const int SleepModeTextViewCapation = 2131427636;
			
			// aapt resource value: 2131428098
			public const int Splitter = 2131428098;
			
			// aapt resource value: 2131427505
			public const int StateActionButton = 2131427505;
			
			// aapt resource value: 2131427947
			public const int StatisticsThisWeekYouReadAvgCaption = 2131427947;
			
			// aapt resource value: 2131427948
			public const int StatsMinutesAvg = 2131427948;
			
			// aapt resource value: 2131427951
			public const int StatsWPMAvg = 2131427951;
			
			// aapt resource value: 2131427952
			public const int StatsWordsDeclination = 2131427952;
			
			// aapt resource value: 2131427506
			public const int Status = 2131427506;
			
			// aapt resource value: 2131427692
			public const int StatusIcon = 2131427692;
			
			// aapt resource value: 2131427486
			public const int StopDownloadButton = 2131427486;
			
			// aapt resource value: 2131427823
			public const int SwitchAbonament = 2131427823;
			
			// aapt resource value: 2131427488
			public const int SwitchButtons = 2131427488;
			
			// aapt resource value: 2131427674
			public const int SwitchContainer = 2131427674;
			
			// aapt resource value: 2131427822
			public const int SwitchLayout = 2131427822;
			
			// aapt resource value: 2131427824
			public const int SwitchRetail = 2131427824;
			
			// aapt resource value: 2131427825
			public const int SwitchRetailAudio = 2131427825;
			
			// aapt resource value: 2131428023
			public const int SwitchToEpubButton = 2131428023;
			
			// aapt resource value: 2131428070
			public const int Switch_ButtonLayout = 2131428070;
			
			// aapt resource value: 2131427808
			public const int SyncProgressLayout = 2131427808;
			
			// aapt resource value: 2131427809
			public const int SyncProgressTitle = 2131427809;
			
			// aapt resource value: 2131427752
			public const int TalvoZoLoginButton = 2131427752;
			
			// aapt resource value: 2131427753
			public const int TalvoZoLoginButtonCaption = 2131427753;
			
			// aapt resource value: 2131428072
			public const int Tab_Icon = 2131428072;
			
			// aapt resource value: 2131428073
			public const int Tab_Name = 2131428073;
			
			// aapt resource value: 2131427782
			public const int TermsLink = 2131427782;
			
			// aapt resource value: 2131427962
			public const int Text = 2131427962;
			
			// aapt resource value: 2131428030
			public const int TimeToSleepMode = 2131428030;
			
			// aapt resource value: 2131427521
			public const int Title = 2131427521;
			
			// aapt resource value: 2131428078
			public const int TitleLayout = 2131428078;
			
			// aapt resource value: 2131428079
			public const int TitleSeparator = 2131428079;
			
			// aapt resource value: 2131428022
			public const int TocButton = 2131428022;
			
			// aapt resource value: 2131427863
			public const int TocCover = 2131427863;
			
			// aapt resource value: 2131427483
			public const int TocTopBar = 2131427483;
			
			// aapt resource value: 2131427959
			public const int TodayCaption = 2131427959;
			
			// aapt resource value: 2131428042
			public const int TogglePlayerStateButton = 2131428042;
			
			// aapt resource value: 2131427788
			public const int TokenEdit = 2131427788;
			
			// aapt resource value: 2131427786
			public const int TokenLayout = 2131427786;
			
			// aapt resource value: 2131427608
			public const int TooManyDevices = 2131427608;
			
			// aapt resource value: 2131427588
			public const int Trial = 2131427588;
			
			// aapt resource value: 2131427589
			public const int TrialCaption = 2131427589;
			
			// aapt resource value: 2131427596
			public const int TrialPlay = 2131427596;
			
			// aapt resource value: 2131427803
			public const int TryForFree = 2131427803;
			
			// aapt resource value: 2131427810
			public const int UnavailableInSubscriptionLayout = 2131427810;
			
			// aapt resource value: 2131427811
			public const int UnavailableInUserSubscription = 2131427811;
			
			// aapt resource value: 2131427683
			public const int UnlimitedOnlyCheckBox = 2131427683;
			
			// aapt resource value: 2131427501
			public const int UpdateButton = 2131427501;
			
			// aapt resource value: 2131427533
			public const int UpdateToLectorConentTextView = 2131427533;
			
			// aapt resource value: 2131427878
			public const int UseAdditionalPaymentMethod = 2131427878;
			
			// aapt resource value: 2131427879
			public const int UseAdditionalPaymentMethodDescription = 2131427879;
			
			// aapt resource value: 2131427876
			public const int UseDeposit = 2131427876;
			
			// aapt resource value: 2131427877
			public const int UseDepositDescription = 2131427877;
			
			// aapt resource value: 2131427874
			public const int UseMoleClubPoints = 2131427874;
			
			// aapt resource value: 2131427936
			public const int UserEmail = 2131427936;
			
			// aapt resource value: 2131427934
			public const int UserLogin = 2131427934;
			
			// aapt resource value: 2131427938
			public const int UserPassword = 2131427938;
			
			// aapt resource value: 2131427908
			public const int UserRating = 2131427908;
			
			// aapt resource value: 2131427964
			public const int UserRatingText = 2131427964;
			
			// aapt resource value: 2131427940
			public const int UserRePassword = 2131427940;
			
			// aapt resource value: 2131427902
			public const int VersionLayout = 2131427902;
			
			// aapt resource value: 2131427849
			public const int WebOuterWrapper = 2131427849;
			
			// aapt resource value: 2131427776
			public const int WebViewFrame = 2131427776;
			
			// aapt resource value: 2131427852
			public const int WebWrapper = 2131427852;
			
			// aapt resource value: 2131427856
			public const int ZoomContainer = 2131427856;
			
			// aapt resource value: 2131427574
			public const int abonament_active = 2131427574;
			
			// aapt resource value: 2131427581
			public const int abonament_active_play = 2131427581;
			
			// aapt resource value: 2131427585
			public const int abonament_buy = 2131427585;
			
			// aapt resource value: 2131427592
			public const int abonament_buy_play = 2131427592;
			
			// aapt resource value: 2131427767
			public const int abonament_container = 2131427767;
			
			// aapt resource value: 2131427598
			public const int abonament_error = 2131427598;
			
			// aapt resource value: 2131427604
			public const int abonament_expired = 2131427604;
			
			// aapt resource value: 2131427582
			public const int abonament_image = 2131427582;
			
			// aapt resource value: 2131427613
			public const int abonament_need_sync = 2131427613;
			
			// aapt resource value: 2131427615
			public const int abonament_progress = 2131427615;
			
			// aapt resource value: 2131428003
			public const int action0 = 2131428003;
			
			// aapt resource value: 2131427468
			public const int action_bar = 2131427468;
			
			// aapt resource value: 2131427329
			public const int action_bar_activity_content = 2131427329;
			
			// aapt resource value: 2131427467
			public const int action_bar_container = 2131427467;
			
			// aapt resource value: 2131427463
			public const int action_bar_root = 2131427463;
			
			// aapt resource value: 2131427330
			public const int action_bar_spinner = 2131427330;
			
			// aapt resource value: 2131427435
			public const int action_bar_subtitle = 2131427435;
			
			// aapt resource value: 2131427434
			public const int action_bar_title = 2131427434;
			
			// aapt resource value: 2131428000
			public const int action_container = 2131428000;
			
			// aapt resource value: 2131427469
			public const int action_context_bar = 2131427469;
			
			// aapt resource value: 2131428007
			public const int action_divider = 2131428007;
			
			// aapt resource value: 2131428001
			public const int action_image = 2131428001;
			
			// aapt resource value: 2131427331
			public const int action_menu_divider = 2131427331;
			
			// aapt resource value: 2131427332
			public const int action_menu_presenter = 2131427332;
			
			// aapt resource value: 2131427465
			public const int action_mode_bar = 2131427465;
			
			// aapt resource value: 2131427464
			public const int action_mode_bar_stub = 2131427464;
			
			// aapt resource value: 2131427436
			public const int action_mode_close_button = 2131427436;
			
			// aapt resource value: 2131428002
			public const int action_text = 2131428002;
			
			// aapt resource value: 2131428016
			public const int actions = 2131428016;
			
			// aapt resource value: 2131427734
			public const int activated = 2131427734;
			
			// aapt resource value: 2131427437
			public const int activity_chooser_view_content = 2131427437;
			
			// aapt resource value: 2131427368
			public const int add = 2131427368;
			
			// aapt resource value: 2131427456
			public const int alertTitle = 2131427456;
			
			// aapt resource value: 2131427420
			public const int all = 2131427420;
			
			// aapt resource value: 2131427394
			public const int always = 2131427394;
			
			// aapt resource value: 2131427424
			public const int async = 2131427424;
			
			// aapt resource value: 2131427406
			public const int auto = 2131427406;
			
			// aapt resource value: 2131428020
			public const int background = 2131428020;
			
			// aapt resource value: 2131427593
			public const int background_image = 2131427593;
			
			// aapt resource value: 2131427583
			public const int barrier = 2131427583;
			
			// aapt resource value: 2131427385
			public const int beginning = 2131427385;
			
			// aapt resource value: 2131427425
			public const int blocking = 2131427425;
			
			// aapt resource value: 2131428046
			public const int body = 2131428046;
			
			// aapt resource value: 2131427766
			public const int books_container = 2131427766;
			
			// aapt resource value: 2131427399
			public const int bottom = 2131427399;
			
			// aapt resource value: 2131427443
			public const int buttonPanel = 2131427443;
			
			// aapt resource value: 2131427559
			public const int button_add_response = 2131427559;
			
			// aapt resource value: 2131427554
			public const int button_attachment = 2131427554;
			
			// aapt resource value: 2131427564
			public const int button_login = 2131427564;
			
			// aapt resource value: 2131427560
			public const int button_refresh = 2131427560;
			
			// aapt resource value: 2131427555
			public const int button_send = 2131427555;
			
			// aapt resource value: 2131427568
			public const int button_update = 2131427568;
			
			// aapt resource value: 2131428004
			public const int cancel_action = 2131428004;
			
			// aapt resource value: 2131427684
			public const int catalogue_grid = 2131427684;
			
			// aapt resource value: 2131427681
			public const int catalogue_grid_container = 2131427681;
			
			// aapt resource value: 2131427673
			public const int catalogue_topbar_container = 2131427673;
			
			// aapt resource value: 2131427720
			public const int categories_list = 2131427720;
			
			// aapt resource value: 2131427356
			public const int category_list_loader = 2131427356;
			
			// aapt resource value: 2131427407
			public const int center = 2131427407;
			
			// aapt resource value: 2131427408
			public const int center_horizontal = 2131427408;
			
			// aapt resource value: 2131427409
			public const int center_vertical = 2131427409;
			
			// aapt resource value: 2131428035
			public const int chapterTitle = 2131428035;
			
			// aapt resource value: 2131427459
			public const int checkbox = 2131427459;
			
			// aapt resource value: 2131427587
			public const int choose_thousands_ebooks = 2131427587;
			
			// aapt resource value: 2131428012
			public const int chronometer = 2131428012;
			
			// aapt resource value: 2131427364
			public const int circular = 2131427364;
			
			// aapt resource value: 2131427416
			public const int clip_horizontal = 2131427416;
			
			// aapt resource value: 2131427417
			public const int clip_vertical = 2131427417;
			
			// aapt resource value: 2131427395
			public const int collapseActionView = 2131427395;
			
			// aapt resource value: 2131427735
			public const int config = 2131427735;
			
			// aapt resource value: 2131427509
			public const int container = 2131427509;
			
			// aapt resource value: 2131427446
			public const int contentPanel = 2131427446;
			
			// aapt resource value: 2131427510
			public const int coordinator = 2131427510;
			
			// aapt resource value: 2131428026
			public const int coverImage = 2131428026;
			
			// aapt resource value: 2131428032
			public const int currentPositionTextView = 2131428032;
			
			// aapt resource value: 2131427453
			public const int custom = 2131427453;
			
			// aapt resource value: 2131427452
			public const int customPanel = 2131427452;
			
			// aapt resource value: 2131427466
			public const int decor_content_parent = 2131427466;
			
			// aapt resource value: 2131427440
			public const int default_activity_button = 2131427440;
			
			// aapt resource value: 2131427512
			public const int design_bottom_sheet = 2131427512;
			
			// aapt resource value: 2131427519
			public const int design_menu_item_action_area = 2131427519;
			
			// aapt resource value: 2131427518
			public const int design_menu_item_action_area_stub = 2131427518;
			
			// aapt resource value: 2131427517
			public const int design_menu_item_text = 2131427517;
			
			// aapt resource value: 2131427516
			public const int design_navigation_view = 2131427516;
			
			// aapt resource value: 2131427794
			public const int details_layout = 2131427794;
			
			// aapt resource value: 2131427376
			public const int disableHome = 2131427376;
			
			// aapt resource value: 2131427626
			public const int dont_ask_again = 2131427626;
			
			// aapt resource value: 2131428041
			public const int donut_progress = 2131428041;
			
			// aapt resource value: 2131427366
			public const int dynamic = 2131427366;
			
			// aapt resource value: 2131427691
			public const int edit_close = 2131427691;
			
			// aapt resource value: 2131427470
			public const int edit_query = 2131427470;
			
			// aapt resource value: 2131427386
			public const int end = 2131427386;
			
			// aapt resource value: 2131428018
			public const int end_padder = 2131428018;
			
			// aapt resource value: 2131427401
			public const int enterAlways = 2131427401;
			
			// aapt resource value: 2131427402
			public const int enterAlwaysCollapsed = 2131427402;
			
			// aapt resource value: 2131427403
			public const int exitUntilCollapsed = 2131427403;
			
			// aapt resource value: 2131427438
			public const int expand_activities_button = 2131427438;
			
			// aapt resource value: 2131427458
			public const int expanded_menu = 2131427458;
			
			// aapt resource value: 2131427418
			public const int fill = 2131427418;
			
			// aapt resource value: 2131427419
			public const int fill_horizontal = 2131427419;
			
			// aapt resource value: 2131427410
			public const int fill_vertical = 2131427410;
			
			// aapt resource value: 2131427706
			public const int first_cell = 2131427706;
			
			// aapt resource value: 2131427422
			public const int @fixed = 2131427422;
			
			// aapt resource value: 2131427426
			public const int forever = 2131427426;
			
			// aapt resource value: 2131427338
			public const int ghost_view = 2131427338;
			
			// aapt resource value: 2131427946
			public const int govLogo = 2131427946;
			
			// aapt resource value: 2131427954
			public const int histogram = 2131427954;
			
			// aapt resource value: 2131427333
			public const int home = 2131427333;
			
			// aapt resource value: 2131427377
			public const int homeAsUp = 2131427377;
			
			// aapt resource value: 2131427365
			public const int horizontal = 2131427365;
			
			// aapt resource value: 2131427442
			public const int icon = 2131427442;
			
			// aapt resource value: 2131428017
			public const int icon_group = 2131428017;
			
			// aapt resource value: 2131427396
			public const int ifRoom = 2131427396;
			
			// aapt resource value: 2131427439
			public const int image = 2131427439;
			
			// aapt resource value: 2131427771
			public const int indicator = 2131427771;
			
			// aapt resource value: 2131428013
			public const int info = 2131428013;
			
			// aapt resource value: 2131427591
			public const int info_before_contract = 2131427591;
			
			// aapt resource value: 2131427550
			public const int input_email = 2131427550;
			
			// aapt resource value: 2131427552
			public const int input_message = 2131427552;
			
			// aapt resource value: 2131427549
			public const int input_name = 2131427549;
			
			// aapt resource value: 2131427563
			public const int input_password = 2131427563;
			
			// aapt resource value: 2131427551
			public const int input_subject = 2131427551;
			
			// aapt resource value: 2131427427
			public const int italic = 2131427427;
			
			// aapt resource value: 2131427328
			public const int item_touch_helper_previous_elevation = 2131427328;
			
			// aapt resource value: 2131427570
			public const int label_author = 2131427570;
			
			// aapt resource value: 2131427571
			public const int label_date = 2131427571;
			
			// aapt resource value: 2131427557
			public const int label_last_updated = 2131427557;
			
			// aapt resource value: 2131427546
			public const int label_message = 2131427546;
			
			// aapt resource value: 2131427572
			public const int label_text = 2131427572;
			
			// aapt resource value: 2131427566
			public const int label_title = 2131427566;
			
			// aapt resource value: 2131427567
			public const int label_version = 2131427567;
			
			// aapt resource value: 2131427508
			public const int largeLabel = 2131427508;
			
			// aapt resource value: 2131427411
			public const int left = 2131427411;
			
			// aapt resource value: 2131428037
			public const int leftToPlayTextView = 2131428037;
			
			// aapt resource value: 2131427956
			public const int ralmetra_icon = 2131427956;
			
			// aapt resource value: 2131427957
			public const int ralmetra_icon_left = 2131427957;
			
			// aapt resource value: 2131427958
			public const int ralmetra_icon_right = 2131427958;
			
			// aapt resource value: 2131427351
			public const int line1 = 2131427351;
			
			// aapt resource value: 2131427352
			public const int line3 = 2131427352;
			
			// aapt resource value: 2131427967
			public const int listLoadingIndicator = 2131427967;
			
			// aapt resource value: 2131427374
			public const int listMode = 2131427374;
			
			// aapt resource value: 2131427573
			public const int list_attachments = 2131427573;
			
			// aapt resource value: 2131427561
			public const int list_feedback_messages = 2131427561;
			
			// aapt resource value: 2131427441
			public const int list_item = 2131427441;
			
			// aapt resource value: 2131427744
			public const int login_layout = 2131427744;
			
			// aapt resource value: 2131427944
			public const int logo = 2131427944;
			
			// aapt resource value: 2131427430
			public const int ltr = 2131427430;
			
			// aapt resource value: 2131428019
			public const int main_content = 2131428019;
			
			// aapt resource value: 2131427763
			public const int main_topbar_container = 2131427763;
			
			// aapt resource value: 2131428104
			public const int masked = 2131428104;
			
			// aapt resource value: 2131427979
			public const int md_buttonDefaultNegative = 2131427979;
			
			// aapt resource value: 2131427978
			public const int md_buttonDefaultNeutral = 2131427978;
			
			// aapt resource value: 2131427980
			public const int md_buttonDefaultPositive = 2131427980;
			
			// aapt resource value: 2131427985
			public const int md_colorA = 2131427985;
			
			// aapt resource value: 2131427984
			public const int md_colorALabel = 2131427984;
			
			// aapt resource value: 2131427986
			public const int md_colorAValue = 2131427986;
			
			// aapt resource value: 2131427994
			public const int md_colorB = 2131427994;
			
			// aapt resource value: 2131427993
			public const int md_colorBLabel = 2131427993;
			
			// aapt resource value: 2131427995
			public const int md_colorBValue = 2131427995;
			
			// aapt resource value: 2131427981
			public const int md_colorChooserCustomFrame = 2131427981;
			
			// aapt resource value: 2131427991
			public const int md_colorG = 2131427991;
			
			// aapt resource value: 2131427990
			public const int md_colorGLabel = 2131427990;
			
			// aapt resource value: 2131427992
			public const int md_colorGValue = 2131427992;
			
			// aapt resource value: 2131427982
			public const int md_colorIndicator = 2131427982;
			
			// aapt resource value: 2131427988
			public const int md_colorR = 2131427988;
			
			// aapt resource value: 2131427987
			public const int md_colorRLabel = 2131427987;
			
			// aapt resource value: 2131427989
			public const int md_colorRValue = 2131427989;
			
			// aapt resource value: 2131427969
			public const int md_content = 2131427969;
			
			// aapt resource value: 2131427974
			public const int md_contentListViewFrame = 2131427974;
			
			// aapt resource value: 2131427975
			public const int md_contentRecyclerView = 2131427975;
			
			// aapt resource value: 2131427968
			public const int md_contentScrollView = 2131427968;
			
			// aapt resource value: 2131427977
			public const int md_control = 2131427977;
			
			// aapt resource value: 2131427972
			public const int md_customViewFrame = 2131427972;
			
			// aapt resource value: 2131427996
			public const int md_grid = 2131427996;
			
			// aapt resource value: 2131427983
			public const int md_hexInput = 2131427983;
			
			// aapt resource value: 2131427999
			public const int md_icon = 2131427999;
			
			// aapt resource value: 2131427997
			public const int md_label = 2131427997;
			
			// aapt resource value: 2131427973
			public const int md_minMax = 2131427973;
			
			// aapt resource value: 2131427970
			public const int md_promptCheckbox = 2131427970;
			
			// aapt resource value: 2131427971
			public const int md_root = 2131427971;
			
			// aapt resource value: 2131427976
			public const int md_title = 2131427976;
			
			// aapt resource value: 2131427998
			public const int md_titleFrame = 2131427998;
			
			// aapt resource value: 2131428006
			public const int media_actions = 2131428006;
			
			// aapt resource value: 2131428047
			public const int message = 2131428047;
			
			// aapt resource value: 2131427387
			public const int middle = 2131427387;
			
			// aapt resource value: 2131427421
			public const int mini = 2131427421;
			
			// aapt resource value: 2131427369
			public const int multiply = 2131427369;
			
			// aapt resource value: 2131427515
			public const int navigation_header_container = 2131427515;
			
			// aapt resource value: 2131427397
			public const int never = 2131427397;
			
			// aapt resource value: 2131427728
			public const int new_password = 2131427728;
			
			// aapt resource value: 2131427743
			public const int no = 2131427743;
			
			// aapt resource value: 2131427378
			public const int none = 2131427378;
			
			// aapt resource value: 2131427367
			public const int normal = 2131427367;
			
			// aapt resource value: 2131427772
			public const int notepad_topbar_container = 2131427772;
			
			// aapt resource value: 2131428015
			public const int notification_background = 2131428015;
			
			// aapt resource value: 2131428009
			public const int notification_main_column = 2131428009;
			
			// aapt resource value: 2131428008
			public const int notification_main_column_container = 2131428008;
			
			// aapt resource value: 2131427736
			public const int one = 2131427736;
			
			// aapt resource value: 2131427770
			public const int pager = 2131427770;
			
			// aapt resource value: 2131427414
			public const int parallax = 2131427414;
			
			// aapt resource value: 2131427445
			public const int parentPanel = 2131427445;
			
			// aapt resource value: 2131427339
			public const int parent_matrix = 2131427339;
			
			// aapt resource value: 2131427415
			public const int pin = 2131427415;
			
			// aapt resource value: 2131428038
			public const int playPanel = 2131428038;
			
			// aapt resource value: 2131427594
			public const int play_by_ralmetra = 2131427594;
			
			// aapt resource value: 2131427595
			public const int play_choose_thousands_ebooks = 2131427595;
			
			// aapt resource value: 2131427945
			public const int plusLogo = 2131427945;
			
			// aapt resource value: 2131427719
			public const int progress = 2131427719;
			
			// aapt resource value: 2131427503
			public const int progress_bar = 2131427503;
			
			// aapt resource value: 2131427334
			public const int progress_circular = 2131427334;
			
			// aapt resource value: 2131427335
			public const int progress_horizontal = 2131427335;
			
			// aapt resource value: 2131427502
			public const int progress_layout = 2131427502;
			
			// aapt resource value: 2131427584
			public const int promo_image = 2131427584;
			
			// aapt resource value: 2131427741
			public const int question = 2131427741;
			
			// aapt resource value: 2131427461
			public const int radio = 2131427461;
			
			// aapt resource value: 2131427840
			public const int read_background = 2131427840;
			
			// aapt resource value: 2131427586
			public const int read_without_limits_ralmetra = 2131427586;
			
			// aapt resource value: 2131427542
			public const int realtabcontent = 2131427542;
			
			// aapt resource value: 2131427869
			public const int refresh_icon = 2131427869;
			
			// aapt resource value: 2131427870
			public const int refresh_progress_icon = 2131427870;
			
			// aapt resource value: 2131427721
			public const int retry_button = 2131427721;
			
			// aapt resource value: 2131427718
			public const int retry_msg = 2131427718;
			
			// aapt resource value: 2131427412
			public const int right = 2131427412;
			
			// aapt resource value: 2131427724
			public const int right_filler = 2131427724;
			
			// aapt resource value: 2131428014
			public const int right_icon = 2131428014;
			
			// aapt resource value: 2131427796
			public const int right_progress_bar = 2131427796;
			
			// aapt resource value: 2131428010
			public const int right_side = 2131428010;
			
			// aapt resource value: 2131427431
			public const int rtl = 2131427431;
			
			// aapt resource value: 2131427361
			public const int samsung_activation_error_dlg = 2131427361;
			
			// aapt resource value: 2131427360
			public const int samsung_activation_loader = 2131427360;
			
			// aapt resource value: 2131427363
			public const int samsung_activation_show_error_msg = 2131427363;
			
			// aapt resource value: 2131427362
			public const int samsung_activation_success_msg = 2131427362;
			
			// aapt resource value: 2131427340
			public const int save_image_matrix = 2131427340;
			
			// aapt resource value: 2131427341
			public const int save_non_transition_alpha = 2131427341;
			
			// aapt resource value: 2131427342
			public const int save_scale_type = 2131427342;
			
			// aapt resource value: 2131427370
			public const int screen = 2131427370;
			
			// aapt resource value: 2131427404
			public const int scroll = 2131427404;
			
			// aapt resource value: 2131427451
			public const int scrollIndicatorDown = 2131427451;
			
			// aapt resource value: 2131427447
			public const int scrollIndicatorUp = 2131427447;
			
			// aapt resource value: 2131427448
			public const int scrollView = 2131427448;
			
			// aapt resource value: 2131427423
			public const int scrollable = 2131427423;
			
			// aapt resource value: 2131427472
			public const int search_badge = 2131427472;
			
			// aapt resource value: 2131427471
			public const int search_bar = 2131427471;
			
			// aapt resource value: 2131427473
			public const int search_button = 2131427473;
			
			// aapt resource value: 2131427478
			public const int search_close_btn = 2131427478;
			
			// aapt resource value: 2131427474
			public const int search_edit_frame = 2131427474;
			
			// aapt resource value: 2131427480
			public const int search_go_btn = 2131427480;
			
			// aapt resource value: 2131427475
			public const int search_mag_icon = 2131427475;
			
			// aapt resource value: 2131427476
			public const int search_plate = 2131427476;
			
			// aapt resource value: 2131427477
			public const int search_src_text = 2131427477;
			
			// aapt resource value: 2131427481
			public const int search_voice_btn = 2131427481;
			
			// aapt resource value: 2131427707
			public const int second_cell = 2131427707;
			
			// aapt resource value: 2131427482
			public const int select_dialog_listview = 2131427482;
			
			// aapt resource value: 2131427918
			public const int shelfs_topbar_container = 2131427918;
			
			// aapt resource value: 2131427460
			public const int shortcut = 2131427460;
			
			// aapt resource value: 2131427379
			public const int showCustom = 2131427379;
			
			// aapt resource value: 2131427380
			public const int showHome = 2131427380;
			
			// aapt resource value: 2131427381
			public const int showTitle = 2131427381;
			
			// aapt resource value: 2131427507
			public const int smallLabel = 2131427507;
			
			// aapt resource value: 2131427514
			public const int snackbar_action = 2131427514;
			
			// aapt resource value: 2131427513
			public const int snackbar_text = 2131427513;
			
			// aapt resource value: 2131427405
			public const int snap = 2131427405;
			
			// aapt resource value: 2131427444
			public const int spacer = 2131427444;
			
			// aapt resource value: 2131427358
			public const int splash_init_loader = 2131427358;
			
			// aapt resource value: 2131427943
			public const int splash_layout = 2131427943;
			
			// aapt resource value: 2131427357
			public const int splash_loader_finished_msg = 2131427357;
			
			// aapt resource value: 2131427359
			public const int splash_progress_msg = 2131427359;
			
			// aapt resource value: 2131427336
			public const int split_action_bar = 2131427336;
			
			// aapt resource value: 2131427371
			public const int src_atop = 2131427371;
			
			// aapt resource value: 2131427372
			public const int src_in = 2131427372;
			
			// aapt resource value: 2131427373
			public const int src_over = 2131427373;
			
			// aapt resource value: 2131427413
			public const int start = 2131427413;
			
			// aapt resource value: 2131427764
			public const int statistics_container = 2131427764;
			
			// aapt resource value: 2131428005
			public const int status_bar_latest_event_content = 2131428005;
			
			// aapt resource value: 2131427737
			public const int step1 = 2131427737;
			
			// aapt resource value: 2131427739
			public const int step2 = 2131427739;
			
			// aapt resource value: 2131427462
			public const int submenuarrow = 2131427462;
			
			// aapt resource value: 2131427479
			public const int submit_area = 2131427479;
			
			// aapt resource value: 2131427375
			public const int tabMode = 2131427375;
			
			// aapt resource value: 2131427955
			public const int tabhost = 2131427955;
			
			// aapt resource value: 2131427353
			public const int text = 2131427353;
			
			// aapt resource value: 2131427354
			public const int text2 = 2131427354;
			
			// aapt resource value: 2131427450
			public const int textSpacerNoButtons = 2131427450;
			
			// aapt resource value: 2131427449
			public const int textSpacerNoTitle = 2131427449;
			
			// aapt resource value: 2131427562
			public const int text_headline = 2131427562;
			
			// aapt resource value: 2131427520
			public const int text_input_password_toggle = 2131427520;
			
			// aapt resource value: 2131427348
			public const int textinput_counter = 2131427348;
			
			// aapt resource value: 2131427349
			public const int textinput_error = 2131427349;
			
			// aapt resource value: 2131427708
			public const int third_cell = 2131427708;
			
			// aapt resource value: 2131428011
			public const int time = 2131428011;
			
			// aapt resource value: 2131427355
			public const int title = 2131427355;
			
			// aapt resource value: 2131427457
			public const int titleDividerNoCustom = 2131427457;
			
			// aapt resource value: 2131428031
			public const int titlePanel = 2131428031;
			
			// aapt resource value: 2131427455
			public const int title_template = 2131427455;
			
			// aapt resource value: 2131427765
			public const int today_container = 2131427765;
			
			// aapt resource value: 2131428021
			public const int toolbar = 2131428021;
			
			// aapt resource value: 2131427400
			public const int top = 2131427400;
			
			// aapt resource value: 2131427846
			public const int topButtonContener = 2131427846;
			
			// aapt resource value: 2131427454
			public const int topPanel = 2131427454;
			
			// aapt resource value: 2131427723
			public const int top_bar = 2131427723;
			
			// aapt resource value: 2131427511
			public const int touch_outside = 2131427511;
			
			// aapt resource value: 2131427343
			public const int transition_current_scene = 2131427343;
			
			// aapt resource value: 2131427344
			public const int transition_layout_save = 2131427344;
			
			// aapt resource value: 2131427345
			public const int transition_position = 2131427345;
			
			// aapt resource value: 2131427346
			public const int transition_scene_layoutid_cache = 2131427346;
			
			// aapt resource value: 2131427347
			public const int transition_transform = 2131427347;
			
			// aapt resource value: 2131427428
			public const int triangle = 2131427428;
			
			// aapt resource value: 2131427738
			public const int two = 2131427738;
			
			// aapt resource value: 2131427429
			public const int underline = 2131427429;
			
			// aapt resource value: 2131427383
			public const int uniform = 2131427383;
			
			// aapt resource value: 2131427337
			public const int up = 2131427337;
			
			// aapt resource value: 2131427382
			public const int useLogo = 2131427382;
			
			// aapt resource value: 2131427565
			public const int view_header = 2131427565;
			
			// aapt resource value: 2131427350
			public const int view_offset_helper = 2131427350;
			
			// aapt resource value: 2131428103
			public const int visible = 2131428103;
			
			// aapt resource value: 2131427569
			public const int web_update_details = 2131427569;
			
			// aapt resource value: 2131427398
			public const int withText = 2131427398;
			
			// aapt resource value: 2131427384
			public const int wrap_content = 2131427384;
			
			// aapt resource value: 2131427553
			public const int wrapper_attachments = 2131427553;
			
			// aapt resource value: 2131427548
			public const int wrapper_feedback = 2131427548;
			
			// aapt resource value: 2131427547
			public const int wrapper_feedback_scroll = 2131427547;
			
			// aapt resource value: 2131427556
			public const int wrapper_messages = 2131427556;
			
			// aapt resource value: 2131427558
			public const int wrapper_messages_buttons = 2131427558;
			
			// aapt resource value: 2131427740
			public const int www = 2131427740;
			
			// aapt resource value: 2131427742
			public const int yes = 2131427742;
		}
	}
}
#pragma warning restore 1591
