#pragma warning disable 1591

namespace Ralmetra.Droid {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        // The ids the code names (the resources themselves are not in the tree); each type has its own block.
        public partial class Animation {
            public const int abc_fade_in = 0x7f010000;
            public const int abc_fade_out = 0x7f010001;
            public const int abc_slide_in_bottom = 0x7f010002;
            public const int activity_close_scale_fade = 0x7f010003;
            public const int activity_exit_from_bottom = 0x7f010004;
            public const int fragment_fade_enter = 0x7f010005;
            public const int fragment_fade_exit = 0x7f010006;
            public const int fragment_slide_left_exit = 0x7f010007;
            public const int fragment_slide_right_enter = 0x7f010008;
        }
        public partial class Attribute {
            public const int collectionHeight = 0x7f020001;
            public const int collectionOverlay = 0x7f020002;
            public const int collectionWidth = 0x7f020003;
            public const int scrollViewStyle = 0x7f020000;
        }
        public partial class Boolean {
            public const int canLandscape = 0x7f030000;
            public const int isLarge = 0x7f030001;
            public const int isXLarge = 0x7f030002;
        }
        public partial class Color {
            public const int transparent = 0x7f040000;
        }
        public partial class Dimension {
            public const int dashboard_cover_height = 0x7f060152;
            public const int dashboard_cover_width = 0x7f060153;
        }
        public partial class Drawable {
            public const int background_rounded_ripple = 0x7f050000;
            public const int bg_grad_box_black_hatched = 0x7f050001;
            public const int book_position_card = 0x7f050002;
            public const int book_position_card_night = 0x7f050003;
            public const int books = 0x7f050004;
            public const int description_placeholder_23 = 0x7f050005;
            public const int dialog_button_backround = 0x7f050006;
            public const int emptyBooks = 0x7f050007;
            public const int gradient_transparent = 0x7f050008;
            public const int ic_action_upload = 0x7f050009;
            public const int ic_book = 0x7f05000a;
            public const int ic_close_small = 0x7f05000b;
            public const int ic_download = 0x7f05000c;
            public const int ic_ellipses_vertical_rounded_rect = 0x7f05000d;
            public const int ic_fast_forward_black_36dp = 0x7f05000e;
            public const int ic_fast_rewind_black_36dp = 0x7f05000f;
            public const int ic_headphones = 0x7f050010;
            public const int ic_indicator_download = 0x7f050011;
            public const int ic_indicator_pause = 0x7f050012;
            public const int ic_indicator_queued = 0x7f050013;
            public const int ic_notification = 0x7f050014;
            public const int ic_pause = 0x7f050015;
            public const int ic_play_white = 0x7f050016;
            public const int ic_search = 0x7f050017;
            public const int ic_thumb_up = 0x7f050018;
            public const int ic_vertical_options = 0x7f050019;
            public const int item_effect = 0x7f05001a;
            public const int logo_full_violet = 0x7f05001b;
            public const int menu_item_bg = 0x7f05001c;
            public const int onBoardingBlackBackground = 0x7f05001d;
            public const int onBoardingDarkArrow = 0x7f05001e;
            public const int onBoardingLightArrow = 0x7f05001f;
            public const int onBoardingWhiteBackground = 0x7f050020;
            public const int options_button = 0x7f050021;
            public const int placeholder_cover = 0x7f050022;
            public const int placeholder_darkTheme = 0x7f050023;
            public const int rounded_button = 0x7f050024;
            public const int rounded_ripple_default = 0x7f050025;
            public const int shadow = 0x7f050026;
            public const int slider_thumb = 0x7f050027;
            public const int snackbar_background = 0x7f050028;
            public const int snackbar_background_dark = 0x7f050029;
        }
        public partial class Id {
            public const int AddFileToPhoneLabel = 0x7f0a0000;
            public const int EBOOK_CHAPTER_VIEW_CELL_MAIN_LAYOUT = 0x7f0a0001;
            public const int EBOOK_CHAPTER_VIEW_CELL_TITLE_VIEW = 0x7f0a0002;
            public const int EmptyPublicationImageView = 0x7f0a0003;
            public const int ImageCover_DownloadStateIcon = 0x7f0a0004;
            public const int ImageCover_PublicationDownloadState = 0x7f0a0005;
            public const int LineTopView = 0x7f0a0006;
            public const int MetaBarHost = 0x7f0a0007;
            public const int NoCollectionsTextView = 0x7f0a0008;
            public const int SignLabel = 0x7f0a0009;
            public const int aMediaPlayer_fragment_container = 0x7f0a000a;
            public const int acAudioSettings = 0x7f0a000b;
            public const int author = 0x7f0a000c;
            public const int authorTextView = 0x7f0a000d;
            public const int back_button = 0x7f0a000e;
            public const int btn_show_options = 0x7f0a000f;
            public const int buttonAddCollection = 0x7f0a0010;
            public const int button_options = 0x7f0a0011;
            public const int cancelSleepModeButton = 0x7f0a0012;
            public const int cancel_sleep_mode_button = 0x7f0a0013;
            public const int cell_tappable_container = 0x7f0a0014;
            public const int circle = 0x7f0a0015;
            public const int clockView = 0x7f0a0016;
            public const int container_settings = 0x7f0a0017;
            public const int container_sub_menu = 0x7f0a0018;
            public const int contentContainer = 0x7f0a0019;
            public const int cover = 0x7f0a001a;
            public const int coverImage = 0x7f0a001b;
            public const int coverView = 0x7f0a001c;
            public const int coversView = 0x7f0a001d;
            public const int currentChapterIconView = 0x7f0a001e;
            public const int deleteView = 0x7f0a001f;
            public const int dialogContainer = 0x7f0a0020;
            public const int dialog_container = 0x7f0a0021;
            public const int divider_bottom = 0x7f0a0022;
            public const int donutProgress = 0x7f0a0023;
            public const int donut_progress = 0x7f0a0024;
            public const int downloadStateButton = 0x7f0a0025;
            public const int ebook_chapter_view_cell_separator = 0x7f0a0026;
            public const int fragmentText = 0x7f0a0027;
            public const int headerText = 0x7f0a0028;
            public const int hours_picker = 0x7f0a0029;
            public const int idSelectButton = 0x7f0a002a;
            public const int idStackContainer = 0x7f0a002b;
            public const int imageView_trash = 0x7f0a002c;
            public const int ivJumpBackwardIcon = 0x7f0a002d;
            public const int ivJumpForwardIcon = 0x7f0a002e;
            public const int ivPlaybackSpeedIcon = 0x7f0a002f;
            public const int iv_card_view_image = 0x7f0a0030;
            public const int label_name = 0x7f0a0031;
            public const int layerBackground = 0x7f0a0032;
            public const int layout = 0x7f0a0033;
            public const int layout_content = 0x7f0a0034;
            public const int mainLayout = 0x7f0a0035;
            public const int margin_layout = 0x7f0a0036;
            public const int message = 0x7f0a0037;
            public const int minutes_picker = 0x7f0a0038;
            public const int navigateToTrashButton = 0x7f0a0039;
            public const int noCollectionsButton = 0x7f0a003a;
            public const int onBoardingImage = 0x7f0a003b;
            public const int onBoardingRectLayout = 0x7f0a003c;
            public const int options = 0x7f0a003d;
            public const int page_fragment_container = 0x7f0a003e;
            public const int playback_settings_component = 0x7f0a003f;
            public const int player_bottom_menu_submenu_back_button = 0x7f0a0040;
            public const int progress = 0x7f0a0041;
            public const int publication_cover = 0x7f0a0042;
            public const int publication_empty_button = 0x7f0a0043;
            public const int publication_empty_no_publication_image = 0x7f0a0044;
            public const int publication_empty_no_publication_text = 0x7f0a0045;
            public const int recyclerView = 0x7f0a0046;
            public const int recycler_view = 0x7f0a0047;
            public const int resizeableLayout = 0x7f0a0048;
            public const int rlJumpBackwardChanger = 0x7f0a0049;
            public const int rlJumpForwardChanger = 0x7f0a004a;
            public const int rlPlaybackSpeedChanger = 0x7f0a004b;
            public const int rlSleepModeChanger = 0x7f0a004c;
            public const int search_close_btn = 0x7f0a004d;
            public const int search_mag_icon = 0x7f0a004e;
            public const int search_plate = 0x7f0a004f;
            public const int search_src_text = 0x7f0a0050;
            public const int seconds_picker = 0x7f0a0051;
            public const int separator = 0x7f0a0052;
            public const int separatorLineView = 0x7f0a0053;
            public const int separatorView = 0x7f0a0054;
            public const int sizeLabel = 0x7f0a0055;
            public const int sleepDonutProgress = 0x7f0a0056;
            public const int sleepWarningText = 0x7f0a0057;
            public const int sleep_mode_component = 0x7f0a0058;
            public const int sleep_mode_container = 0x7f0a0059;
            public const int snackbar_text = 0x7f0a005a;
            public const int start_countdown_button = 0x7f0a005b;
            public const int stateButton = 0x7f0a005c;
            public const int stateButtonIcon = 0x7f0a005d;
            public const int sub_menu_component = 0x7f0a005e;
            public const int sub_menu_option_selected = 0x7f0a005f;
            public const int sub_menu_option_title = 0x7f0a0060;
            public const int sub_menu_recycler = 0x7f0a0061;
            public const int sub_menu_title = 0x7f0a0062;
            public const int swSleepModeSwitch = 0x7f0a0063;
            public const int switchToPlayerOnBoardingLayout = 0x7f0a0064;
            public const int switchToPlayerOnBoardingText = 0x7f0a0065;
            public const int tappableView = 0x7f0a0066;
            public const int textView_publications_count = 0x7f0a0067;
            public const int textView_trash = 0x7f0a0068;
            public const int time_tv = 0x7f0a0069;
            public const int timestampView = 0x7f0a006a;
            public const int title = 0x7f0a006b;
            public const int titleTextView = 0x7f0a006c;
            public const int toc_Item_Container = 0x7f0a006d;
            public const int toc_Item_ContentArea = 0x7f0a006e;
            public const int toc_Item_DeleteButton = 0x7f0a006f;
            public const int toc_Item_Location = 0x7f0a0070;
            public const int toc_Item_Separator = 0x7f0a0071;
            public const int toc_Item_Timestamp = 0x7f0a0072;
            public const int toc_Item_Title = 0x7f0a0073;
            public const int trashButtonContainer = 0x7f0a0074;
            public const int tvJumpBackward = 0x7f0a0075;
            public const int tvJumpBackwardValue = 0x7f0a0076;
            public const int tvJumpForward = 0x7f0a0077;
            public const int tvJumpForwardValue = 0x7f0a0078;
            public const int tvPlaybackSpeed = 0x7f0a0079;
            public const int tvPlaybackSpeedValue = 0x7f0a007a;
            public const int tvSleepMode = 0x7f0a007b;
            public const int tvSleepModeValue = 0x7f0a007c;
            public const int tv_hours_minutes_colon = 0x7f0a007d;
            public const int tv_minutes_seconds_colon = 0x7f0a007e;
            public const int vJumpForwardSeparator = 0x7f0a007f;
            public const int vPlaybackSpeedSeparator = 0x7f0a0080;
            public const int vSleepModeSeparator = 0x7f0a0081;
            public const int v_overlay = 0x7f0a0082;
            public const int viewContainer = 0x7f0a0083;
        }
        public partial class Layout {
            public const int BookshelfCollectionListItem = 0x7f0b0000;
            public const int BookshelfCollectionTrashListItem = 0x7f0b0001;
            public const int BookshelfPublicationEmptyView = 0x7f0b0002;
            public const int BookshelfPublicationGridItem = 0x7f0b0003;
            public const int BookshelfPublicationListItem = 0x7f0b0004;
            public const int ChooseColectionNoCollection = 0x7f0b0005;
            public const int ChooseCollectionsGridViewItem = 0x7f0b0006;
            public const int FastListViewRenderer = 0x7f0b0007;
            public const int KindlePublicationCoverView = 0x7f0b0008;
            public const int KindleStateButton = 0x7f0b0009;
            public const int ListItemBookshelfCollection = 0x7f0b000a;
            public const int ListItemBookshelfCollectionTrash = 0x7f0b000b;
            public const int ListItemBookshelfNoContent = 0x7f0b000c;
            public const int RalmetraBookmarkCell = 0x7f0b000d;
            public const int RalmetraListView = 0x7f0b000e;
            public const int cell_collection_publication_vertical = 0x7f0b000f;
            public const int component_audio_settings = 0x7f0b0010;
            public const int control_collection_covers_list = 0x7f0b0011;
            public const int control_download_state_button = 0x7f0b0012;
            public const int dashboard_recyclerview = 0x7f0b0013;
            public const int droid_audio_chapter_page = 0x7f0b0014;
            public const int ebook_chapter_cell = 0x7f0b0015;
            public const int ebook_quote_cell = 0x7f0b0016;
            public const int epubitem_viewer_toc_quote = 0x7f0b0017;
            public const int fragment_audio_settings = 0x7f0b0018;
            public const int fragment_playback_settings = 0x7f0b0019;
            public const int fragment_sleep_mode_settings = 0x7f0b001a;
            public const int kindle_bookshelf_publication_grid_item_view = 0x7f0b001b;
            public const int kindle_bookshelf_publication_list_item_view = 0x7f0b001c;
            public const int kindle_bookshelf_publication_list_item_view_empty = 0x7f0b001d;
            public const int layout_horizontal_listview = 0x7f0b001e;
            public const int listitem_viewer_search = 0x7f0b001f;
            public const int playback_cover = 0x7f0b0020;
            public const int player_settings_sub_menu = 0x7f0b0021;
            public const int player_settings_sub_menu_optionitem = 0x7f0b0022;
            public const int player_settings_sub_menu_view = 0x7f0b0023;
            public const int publication_cover_view = 0x7f0b0024;
            public const int resize_layout = 0x7f0b0025;
            public const int showcase_above_filters = 0x7f0b0026;
            public const int showcase_above_option = 0x7f0b0027;
            public const int showcase_book_position = 0x7f0b0028;
            public const int showcase_left_text = 0x7f0b0029;
            public const int showcase_player_left_to_play = 0x7f0b002a;
            public const int showcase_search = 0x7f0b002b;
            public const int showcase_switch_to_player = 0x7f0b002c;
            public const int showcase_viewer_settings = 0x7f0b002d;
            public const int view_list_item_choose_collection = 0x7f0b002e;
            public const int view_list_item_choose_collection_empty = 0x7f0b002f;
            public const int view_playback_settings = 0x7f0b0030;
            public const int view_sleep_mode_settings = 0x7f0b0031;
            public const int viewer_root = 0x7f0b0032;
        }
        public partial class Mipmap {
            public const int BookCoverPlaceholder = 0x7f0c0000;
            public const int ic_launcher_with_background = 0x7f0c0001;
            public const int notification = 0x7f0c0002;
        }
        public partial class Style {
            public const int Button_Flat = 0x7f0d0000;
            public const int DashboardScrollViewStyle = 0x7f0d0001;
            public const int FixAppCompatListView = 0x7f0d0002;
            public const int ListView_Search = 0x7f0d0003;
            public const int PaleBlueBlueThemeAndroid = 0x7f0d0004;
            public const int ScrollBarStyle = 0x7f0d0005;
            public const int Theme_App = 0x7f0d0006;
            public const int scrollViewTheme = 0x7f0d0007;
        }
        public partial class Styleable {
            public static int[] DroidCollectionCoversView = new int[] { 0x7f020001, 0x7f020002, 0x7f020003 };
            public const int DroidCollectionCoversView_collectionHeight = 0;
            public const int DroidCollectionCoversView_collectionOverlay = 1;
            public const int DroidCollectionCoversView_collectionWidth = 2;
        }
    }
}
