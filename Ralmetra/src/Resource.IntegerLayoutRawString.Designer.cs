namespace Ralmetra
{
    public partial class Resource
    {
        public partial class Id
        {
            static Id()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Id()
            {
            }
        }

        public partial class Integer
        {
            public const int abc_config_activityDefaultDur = 2131623936;
            public const int abc_config_activityShortDur = 2131623937;
            public const int app_bar_elevation_anim_duration = 2131623941;
            public const int bottom_sheet_slide_duration = 2131623942;
            public const int cancel_button_image_alpha = 2131623938;
            public const int config_tooltipAnimTime = 2131623939;
            public const int default_circle_indicator_orientation = 2131623946;
            public const int default_title_indicator_footer_indicator_style = 2131623947;
            public const int default_title_indicator_line_position = 2131623948;
            public const int default_underline_indicator_fade_delay = 2131623949;
            public const int default_underline_indicator_fade_length = 2131623950;
            public const int design_snackbar_text_max_lines = 2131623940;
            public const int hide_password_duration = 2131623943;
            public const int show_password_duration = 2131623944;
            public const int status_bar_notification_info_maxnum = 2131623945;

            static Integer()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Integer()
            {
            }
        }

        public partial class Layout
        {
            public const int abc_action_bar_title_item = 2130903040;
            public const int abc_action_bar_up_container = 2130903041;
            public const int abc_action_bar_view_list_nav_layout = 2130903042;
            public const int abc_action_menu_item_layout = 2130903043;
            public const int abc_action_menu_layout = 2130903044;
            public const int abc_action_mode_bar = 2130903045;
            public const int abc_action_mode_close_item_material = 2130903046;
            public const int abc_activity_chooser_view = 2130903047;
            public const int abc_activity_chooser_view_list_item = 2130903048;
            public const int abc_alert_dialog_button_bar_material = 2130903049;
            public const int abc_alert_dialog_material = 2130903050;
            public const int abc_alert_dialog_title_material = 2130903051;
            public const int abc_dialog_title_material = 2130903052;
            public const int abc_expanded_menu_layout = 2130903053;
            public const int abc_list_menu_item_checkbox = 2130903054;
            public const int abc_list_menu_item_icon = 2130903055;
            public const int abc_list_menu_item_layout = 2130903056;
            public const int abc_list_menu_item_radio = 2130903057;
            public const int abc_popup_menu_header_item_layout = 2130903058;
            public const int abc_popup_menu_item_layout = 2130903059;
            public const int abc_screen_content_include = 2130903060;
            public const int abc_screen_simple = 2130903061;
            public const int abc_screen_simple_overlay_action_mode = 2130903062;
            public const int abc_screen_toolbar = 2130903063;
            public const int abc_search_dropdown_item_icons_2line = 2130903064;
            public const int abc_search_view = 2130903065;
            public const int abc_select_dialog_material = 2130903066;
            public const int Audio_TOC = 2130903067;
            public const int Audio_TOC_Item = 2130903068;
            public const int design_bottom_navigation_item = 2130903069;
            public const int design_bottom_sheet_dialog = 2130903070;
            public const int design_layout_snackbar = 2130903071;
            public const int design_layout_snackbar_include = 2130903072;
            public const int design_layout_tab_icon = 2130903073;
            public const int design_layout_tab_text = 2130903074;
            public const int design_menu_item_action_area = 2130903075;
            public const int design_navigation_item = 2130903076;
            public const int design_navigation_item_header = 2130903077;
            public const int design_navigation_item_separator = 2130903078;
            public const int design_navigation_item_subheader = 2130903079;
            public const int design_navigation_menu = 2130903080;
            public const int design_navigation_menu_item = 2130903081;
            public const int design_text_input_password_icon = 2130903082;
            public const int Dialog_AppUpdateRequired = 2130903083;
            public const int Dialog_How_To_Audiobook = 2130903084;
            public const int Dialog_Permissions = 2130903085;
            public const int Dialog_Update_To_Lector_Later = 2130903086;
            public const int Dialog_Welcome = 2130903087;
            public const int Dialog_Welcome_2005600 = 2130903088;
            public const int fragment_tabs = 2130903089;
            public const int hockeyapp_activity_expiry_info = 2130903090;
            public const int hockeyapp_activity_feedback = 2130903091;
            public const int hockeyapp_activity_login = 2130903092;
            public const int hockeyapp_activity_update = 2130903093;
            public const int hockeyapp_fragment_update = 2130903094;
            public const int hockeyapp_view_feedback_message = 2130903095;
            public const int Layout_Abonament = 2130903096;
            public const int Layout_AbonamentActive = 2130903097;
            public const int Layout_AbonamentActivePlay = 2130903098;
            public const int Layout_AbonamentBuy = 2130903099;
            public const int Layout_AbonamentBuyPlay = 2130903100;
            public const int Layout_AbonamentError = 2130903101;
            public const int Layout_AbonamentExpired = 2130903102;
            public const int Layout_AbonamentNeedSync = 2130903103;
            public const int Layout_AbonamentProgress = 2130903104;
            public const int Layout_Account = 2130903105;
            public const int Layout_AdultOnly = 2130903106;
            public const int Layout_AudiobookSettings = 2130903107;
            public const int Layout_BookListItem = 2130903108;
            public const int Layout_BookListItemGrid = 2130903109;
            public const int Layout_BookmarkListItem = 2130903110;
            public const int Layout_BookSettings = 2130903111;
            public const int Layout_ButtonDescriptionItem = 2130903112;
            public const int Layout_ButtonsDescriptionsDialogFragment = 2130903113;
            public const int Layout_Catalogue = 2130903114;
            public const int Layout_CatalogueFiltersDialog = 2130903115;
            public const int Layout_CatalogueGridFragment = 2130903116;
            public const int Layout_CatalogueListItem = 2130903117;
            public const int Layout_CatalogueLoadingFooter = 2130903118;
            public const int Layout_CatalogueOneItemRow = 2130903119;
            public const int Layout_CatalogueThreeItemsRow = 2130903120;
            public const int Layout_CatalogueTopBar = 2130903121;
            public const int Layout_CatalogueTwoItemsRow = 2130903122;
            public const int Layout_CategoryChoiceDialog = 2130903123;
            public const int Layout_CategoryList = 2130903124;
            public const int Layout_CategoryListItem = 2130903125;
            public const int Layout_ChangePassword = 2130903126;
            public const int Layout_ChooseCountryActivity = 2130903127;
            public const int Layout_CreateAccountPrompt = 2130903128;
            public const int Layout_CreateAccountPromptContent = 2130903129;
            public const int Layout_CreateAccountPromptTopBar = 2130903130;
            public const int Layout_LoginActivity = 2130903131;
            public const int Layout_MainNoTouch = 2130903132;
            public const int Layout_MainScreen = 2130903133;
            public const int Layout_MainScreenShelfs = 2130903134;
            public const int Layout_MainScreenViewPagerFragment = 2130903135;
            public const int Layout_MyRalmetraTopBar = 2130903136;
            public const int Layout_Notepad = 2130903137;
            public const int Layout_NotepadTopBar = 2130903138;
            public const int Layout_PlayLogin = 2130903139;
            public const int Layout_PlusAcceptTermsDialog = 2130903140;
            public const int Layout_PlusLoginDialog = 2130903141;
            public const int Layout_PositionChooseDialog = 2130903142;
            public const int Layout_ProductPage = 2130903143;
            public const int Layout_ProductPageDetails = 2130903144;
            public const int Layout_ProductPageDetailsFormats = 2130903145;
            public const int Layout_ProductPageTopBar = 2130903146;
            public const int Layout_Read = 2130903147;
            public const int Layout_Read_BottomStatus = 2130903148;
            public const int Layout_RefreshButton = 2130903149;
            public const int Layout_RetailBuyDialog = 2130903150;
            public const int Layout_SearchFooter = 2130903151;
            public const int Layout_SearchListItem = 2130903152;
            public const int Layout_Settings = 2130903153;
            public const int Layout_SettingsLogin = 2130903154;
            public const int Layout_SettingsTopBar = 2130903155;
            public const int Layout_SettingsVersion = 2130903156;
            public const int Layout_ShelfItem = 2130903157;
            public const int Layout_ShelfListItem = 2130903158;
            public const int Layout_ShelfOneItemRow = 2130903159;
            public const int Layout_Shelfs = 2130903160;
            public const int Layout_ShelfsTopBar = 2130903161;
            public const int Layout_ShelfThreeItemsRow = 2130903162;
            public const int Layout_ShelfTwoItemsRow = 2130903163;
            public const int Layout_SignUp = 2130903164;
            public const int Layout_SignUpCheckboxes = 2130903165;
            public const int Layout_SignUpEmailNote = 2130903166;
            public const int Layout_SignUpForm = 2130903167;
            public const int Layout_SignUpSafetyNote = 2130903168;
            public const int Layout_SignUpTopBar = 2130903169;
            public const int Layout_SplashScreen = 2130903170;
            public const int Layout_Statistic = 2130903171;
            public const int Layout_Tabs = 2130903172;
            public const int Layout_TalvoZoAcceptTermsDialog = 2130903173;
            public const int Layout_TalvoZoLogin = 2130903174;
            public const int Layout_TalvoZoSplashScreen = 2130903175;
            public const int Layout_Today = 2130903176;
            public const int Layout_TopBar = 2130903177;
            public const int Layout_UnlimitedPurchase = 2130903178;
            public const int Layout_UserRatingDialogFragment = 2130903179;
            public const int ListLoading = 2130903180;
            public const int md_dialog_basic = 2130903181;
            public const int md_dialog_basic_check = 2130903182;
            public const int md_dialog_colorchooser = 2130903183;
            public const int md_dialog_custom = 2130903184;
            public const int md_dialog_input = 2130903185;
            public const int md_dialog_input_check = 2130903186;
            public const int md_dialog_list = 2130903187;
            public const int md_dialog_list_check = 2130903188;
            public const int md_dialog_progress = 2130903189;
            public const int md_dialog_progress_indeterminate = 2130903190;
            public const int md_dialog_progress_indeterminate_horizontal = 2130903191;
            public const int md_listitem = 2130903192;
            public const int md_listitem_multichoice = 2130903193;
            public const int md_listitem_singlechoice = 2130903194;
            public const int md_preference_custom = 2130903195;
            public const int md_simplelist_item = 2130903196;
            public const int md_stub_actionbuttons = 2130903197;
            public const int md_stub_colorchooser_custom = 2130903198;
            public const int md_stub_colorchooser_grid = 2130903199;
            public const int md_stub_inputpref = 2130903200;
            public const int md_stub_progress = 2130903201;
            public const int md_stub_progress_indeterminate = 2130903202;
            public const int md_stub_progress_indeterminate_horizontal = 2130903203;
            public const int md_stub_titleframe = 2130903204;
            public const int md_stub_titleframe_lesspadding = 2130903205;
            public const int notification_action = 2130903206;
            public const int notification_action_tombstone = 2130903207;
            public const int notification_media_action = 2130903208;
            public const int notification_media_cancel_action = 2130903209;
            public const int notification_template_big_media = 2130903210;
            public const int notification_template_big_media_custom = 2130903211;
            public const int notification_template_big_media_narrow = 2130903212;
            public const int notification_template_big_media_narrow_custom = 2130903213;
            public const int notification_template_custom_big = 2130903214;
            public const int notification_template_icon_group = 2130903215;
            public const int notification_template_lines_media = 2130903216;
            public const int notification_template_media = 2130903217;
            public const int notification_template_media_custom = 2130903218;
            public const int notification_template_part_chronometer = 2130903219;
            public const int notification_template_part_time = 2130903220;
            public const int Player = 2130903221;
            public const int PositionItem = 2130903222;
            public const int ProgressDialog = 2130903223;
            public const int SearchText = 2130903224;
            public const int select_dialog_item_material = 2130903225;
            public const int select_dialog_multichoice_material = 2130903226;
            public const int select_dialog_singlechoice_material = 2130903227;
            public const int support_simple_spinner_dropdown_item = 2130903228;
            public const int tooltip = 2130903229;
            public const int TutorialDialog = 2130903230;
            public const int View_ClockValue = 2130903231;
            public const int View_FontItem = 2130903232;
            public const int View_ReadPopup = 2130903233;
            public const int View_Section = 2130903234;
            public const int View_Switch = 2130903235;
            public const int View_SwitchButton = 2130903236;
            public const int View_SwitchStretchButton = 2130903237;
            public const int View_TabIndicator = 2130903238;
            public const int WP7Read = 2130903239;
            public const int WP7Read_ImageZoom = 2130903240;
            public const int WP7Read_MarkBar = 2130903241;
            public const int WP7Read_Search = 2130903242;
            public const int WP7Read_SearchBar = 2130903243;
            public const int WP7Read_Seekbar = 2130903244;
            public const int WP7Read_TOC = 2130903245;
            public const int WP7Read_TopBar = 2130903246;

            static Layout()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Layout()
            {
            }
        }

        public partial class Raw
        {
            public const int android = 2131165184;
            public const int android_tap_fix = 2131165185;
            public const int book = 2131165186;
            public const int conf_lgm_patch_2 = 2131165187;
            public const int dbpatch_conf1 = 2131165188;
            public const int dbpatch_conf10 = 2131165189;
            public const int dbpatch_conf11 = 2131165190;
            public const int dbpatch_conf12 = 2131165191;
            public const int dbpatch_conf13 = 2131165192;
            public const int dbpatch_conf2 = 2131165193;
            public const int dbpatch_conf3 = 2131165194;
            public const int dbpatch_conf4 = 2131165195;
            public const int dbpatch_conf5 = 2131165196;
            public const int dbpatch_conf6 = 2131165197;
            public const int dbpatch_conf7 = 2131165198;
            public const int dbpatch_conf8 = 2131165199;
            public const int dbpatch_conf9 = 2131165200;
            public const int dbpatch_doc1 = 2131165201;
            public const int dbpatch_doc10 = 2131165202;
            public const int dbpatch_doc11 = 2131165203;
            public const int dbpatch_doc2 = 2131165204;
            public const int dbpatch_doc3 = 2131165205;
            public const int dbpatch_doc4 = 2131165206;
            public const int dbpatch_doc5 = 2131165207;
            public const int dbpatch_doc6 = 2131165208;
            public const int dbpatch_doc7 = 2131165209;
            public const int dbpatch_doc8 = 2131165210;
            public const int dbpatch_doc9 = 2131165211;
            public const int doc_lgm_patch_2_00 = 2131165212;
            public const int doc_lgm_patch_2_10 = 2131165213;
            public const int doc_lgm_patch_2_11 = 2131165214;
            public const int ellipsis = 2131165215;
            public const int inkbook_pl = 2131165216;
            public const int jquery = 2131165217;
            public const int ralmetra = 2131165218;
            public const int paging = 2131165219;

            static Raw()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Raw()
            {
            }
        }

        public partial class String
        {
            public const int ApplicationLabel = 2131230856;
            public const int ApplicationName = 2131230721;
            public const int ApplicationNotCertifiedForThisDevice = 2131230863;
            public const int CategorySelection = 2131230857;
            public const int Hello = 2131230720;
            public const int SettingsEinkFullRefresh = 2131230858;
            public const int SettingsOneHandPageChange = 2131230860;
            public const int SettingsOneHandPageChangeDesc = 2131230861;
            public const int SettingsOpenBookOnAppStart = 2131230859;
            public const int YourPacketIsNotAvailableForEinks = 2131230862;
            public const int abc_action_bar_home_description = 2131230722;
            public const int abc_action_bar_home_description_format = 2131230723;
            public const int abc_action_bar_home_subtitle_description_format = 2131230724;
            public const int abc_action_bar_up_description = 2131230725;
            public const int abc_action_menu_overflow_description = 2131230726;
            public const int abc_action_mode_done = 2131230727;
            public const int abc_activity_chooser_view_see_all = 2131230728;
            public const int abc_activitychooserview_choose_application = 2131230729;
            public const int abc_capital_off = 2131230730;
            public const int abc_capital_on = 2131230731;
            public const int abc_font_family_body_1_material = 2131230743;
            public const int abc_font_family_body_2_material = 2131230744;
            public const int abc_font_family_button_material = 2131230745;
            public const int abc_font_family_caption_material = 2131230746;
            public const int abc_font_family_display_1_material = 2131230747;
            public const int abc_font_family_display_2_material = 2131230748;
            public const int abc_font_family_display_3_material = 2131230749;
            public const int abc_font_family_display_4_material = 2131230750;
            public const int abc_font_family_headline_material = 2131230751;
            public const int abc_font_family_menu_material = 2131230752;
            public const int abc_font_family_subhead_material = 2131230753;
            public const int abc_font_family_title_material = 2131230754;
            public const int abc_search_hint = 2131230732;
            public const int abc_searchview_description_clear = 2131230733;
            public const int abc_searchview_description_query = 2131230734;
            public const int abc_searchview_description_search = 2131230735;
            public const int abc_searchview_description_submit = 2131230736;
            public const int abc_searchview_description_voice = 2131230737;
            public const int abc_shareactionprovider_share_with = 2131230738;
            public const int abc_shareactionprovider_share_with_application = 2131230739;
            public const int abc_toolbar_collapse_description = 2131230740;
            public const int app_name = 2131230855;
            public const int appbar_scrolling_view_behavior = 2131230755;
            public const int bottom_sheet_behavior = 2131230756;
            public const int character_counter_pattern = 2131230757;
            public const int cmg_notification_channel_name = 2131230866;
            public const int fb_app_id = 2131230865;
            public const int fb_test_app_id = 2131230864;
            public const int ga_trackingId = 2131230854;
            public const int hockeyapp_crash_dialog_app_name_fallback = 2131230764;
            public const int hockeyapp_crash_dialog_message = 2131230765;
            public const int hockeyapp_crash_dialog_negative_button = 2131230766;
            public const int hockeyapp_crash_dialog_neutral_button = 2131230767;
            public const int hockeyapp_crash_dialog_positive_button = 2131230768;
            public const int hockeyapp_crash_dialog_title = 2131230769;
            public const int hockeyapp_dialog_error_message = 2131230770;
            public const int hockeyapp_dialog_error_title = 2131230771;
            public const int hockeyapp_dialog_negative_button = 2131230772;
            public const int hockeyapp_dialog_positive_button = 2131230773;
            public const int hockeyapp_download_failed_dialog_message = 2131230774;
            public const int hockeyapp_download_failed_dialog_negative_button = 2131230775;
            public const int hockeyapp_download_failed_dialog_positive_button = 2131230776;
            public const int hockeyapp_download_failed_dialog_title = 2131230777;
            public const int hockeyapp_error_no_network_message = 2131230778;
            public const int hockeyapp_expiry_info_text = 2131230779;
            public const int hockeyapp_expiry_info_title = 2131230780;
            public const int hockeyapp_feedback_attach_file = 2131230781;
            public const int hockeyapp_feedback_attach_picture = 2131230782;
            public const int hockeyapp_feedback_attachment_added = 2131230783;
            public const int hockeyapp_feedback_attachment_button_text = 2131230784;
            public const int hockeyapp_feedback_attachment_error = 2131230785;
            public const int hockeyapp_feedback_attachment_loading = 2131230786;
            public const int hockeyapp_feedback_attachment_remove_description = 2131230787;
            public const int hockeyapp_feedback_attachment_removed = 2131230788;
            public const int hockeyapp_feedback_email_hint = 2131230789;
            public const int hockeyapp_feedback_email_hint_required = 2131230790;
            public const int hockeyapp_feedback_failed_text = 2131230791;
            public const int hockeyapp_feedback_failed_title = 2131230792;
            public const int hockeyapp_feedback_fetching_feedback_text = 2131230793;
            public const int hockeyapp_feedback_generic_error = 2131230794;
            public const int hockeyapp_feedback_last_updated_text = 2131230795;
            public const int hockeyapp_feedback_max_attachments_allowed = 2131230796;
            public const int hockeyapp_feedback_message_hint = 2131230797;
            public const int hockeyapp_feedback_message_hint_required = 2131230798;
            public const int hockeyapp_feedback_name_hint = 2131230799;
            public const int hockeyapp_feedback_name_hint_required = 2131230800;
            public const int hockeyapp_feedback_refresh_button_text = 2131230801;
            public const int hockeyapp_feedback_response_button_text = 2131230802;
            public const int hockeyapp_feedback_select_file = 2131230803;
            public const int hockeyapp_feedback_select_picture = 2131230804;
            public const int hockeyapp_feedback_send_button_text = 2131230805;
            public const int hockeyapp_feedback_send_generic_error = 2131230806;
            public const int hockeyapp_feedback_send_network_error = 2131230807;
            public const int hockeyapp_feedback_sending_feedback_text = 2131230808;
            public const int hockeyapp_feedback_sent_toast = 2131230809;
            public const int hockeyapp_feedback_subject_hint = 2131230810;
            public const int hockeyapp_feedback_subject_hint_required = 2131230811;
            public const int hockeyapp_feedback_title = 2131230812;
            public const int hockeyapp_feedback_validate_email_empty = 2131230813;
            public const int hockeyapp_feedback_validate_email_error = 2131230814;
            public const int hockeyapp_feedback_validate_name_error = 2131230815;
            public const int hockeyapp_feedback_validate_subject_error = 2131230816;
            public const int hockeyapp_feedback_validate_text_error = 2131230817;
            public const int hockeyapp_login_email_hint = 2131230818;
            public const int hockeyapp_login_email_hint_required = 2131230819;
            public const int hockeyapp_login_headline_text = 2131230820;
            public const int hockeyapp_login_headline_text_email_only = 2131230821;
            public const int hockeyapp_login_login_button_text = 2131230822;
            public const int hockeyapp_login_missing_credentials_toast = 2131230823;
            public const int hockeyapp_login_password_hint = 2131230824;
            public const int hockeyapp_login_password_hint_required = 2131230825;
            public const int hockeyapp_paint_dialog_message = 2131230826;
            public const int hockeyapp_paint_dialog_negative_button = 2131230827;
            public const int hockeyapp_paint_dialog_neutral_button = 2131230828;
            public const int hockeyapp_paint_dialog_positive_button = 2131230829;
            public const int hockeyapp_paint_indicator_toast = 2131230830;
            public const int hockeyapp_paint_menu_clear = 2131230831;
            public const int hockeyapp_paint_menu_save = 2131230832;
            public const int hockeyapp_paint_menu_undo = 2131230833;
            public const int hockeyapp_permission_dialog_negative_button = 2131230834;
            public const int hockeyapp_permission_dialog_positive_button = 2131230835;
            public const int hockeyapp_permission_update_message = 2131230836;
            public const int hockeyapp_permission_update_title = 2131230837;
            public const int hockeyapp_update_button = 2131230838;
            public const int hockeyapp_update_dialog_message = 2131230839;
            public const int hockeyapp_update_dialog_negative_button = 2131230840;
            public const int hockeyapp_update_dialog_positive_button = 2131230841;
            public const int hockeyapp_update_dialog_title = 2131230842;
            public const int hockeyapp_update_mandatory_toast = 2131230843;
            public const int hockeyapp_update_version_details_label = 2131230844;
            public const int library_name = 2131230763;
            public const int md_back_label = 2131230845;
            public const int md_cancel_label = 2131230846;
            public const int md_choose_label = 2131230847;
            public const int md_custom_label = 2131230848;
            public const int md_done_label = 2131230849;
            public const int md_error_label = 2131230850;
            public const int md_presets_label = 2131230851;
            public const int md_storage_perm_error = 2131230852;
            public const int new_folder = 2131230853;
            public const int password_toggle_content_description = 2131230758;
            public const int path_password_eye = 2131230759;
            public const int path_password_eye_mask_strike_through = 2131230760;
            public const int path_password_eye_mask_visible = 2131230761;
            public const int path_password_strike_through = 2131230762;
            public const int search_menu_title = 2131230741;
            public const int status_bar_notification_info_overflow = 2131230742;

            static String()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private String()
            {
            }
        }
    }
}
