#pragma warning disable 1591
// The app's resource ids, kept by hand as Xamarin.Android projects keep this file (the build would
// write it from Resources/). The attribute names this class to the Android host.

[assembly: global::Android.Runtime.ResourceDesignerAttribute("Brirarel.Resource", IsApplication=true)]

namespace Brirarel
{
	public partial class Resource
	{
		public partial class Attribute
		{
			// aapt resource value: 0x7F010000
			public const int state_indeterminate = 2130771968;
		}
		public partial class Drawable
		{
			// aapt resource value: 0x7F020000
			public const int abc_btn_check_material_anim = 2130837504;
			// aapt resource value: 0x7F020001
			public const int brirarel = 2130837505;
			// aapt resource value: 0x7F020002
			public const int flatten = 2130837506;
			// aapt resource value: 0x7F020003
			public const int ic_add_black_24dp = 2130837507;
			// aapt resource value: 0x7F020004
			public const int ic_control_joystick = 2130837508;
			// aapt resource value: 0x7F020005
			public const int ic_control_slider_back = 2130837509;
			// aapt resource value: 0x7F020006
			public const int ic_dot_green = 2130837510;
			// aapt resource value: 0x7F020007
			public const int ic_dot_white = 2130837511;
			// aapt resource value: 0x7F020008
			public const int ic_minus_black_24dp = 2130837512;
			// aapt resource value: 0x7F020009
			public const int ic_plus_64dp = 2130837513;
			// aapt resource value: 0x7F02000A
			public const int icon = 2130837514;
			// aapt resource value: 0x7F02000B
			public const int notification_tempate_icon_low = 2130837515;
			// aapt resource value: 0x7F02000C
			public const int picture_background_border = 2130837516;
			// aapt resource value: 0x7F02000D
			public const int stretch = 2130837517;
			// aapt resource value: 0x7F020F00
			public const int ic_archive = 2130841344;
			// aapt resource value: 0x7F020F01
			public const int ic_archive_backward = 2130841345;
			// aapt resource value: 0x7F020F02
			public const int ic_archive_forward = 2130841346;
			// aapt resource value: 0x7F020F03
			public const int ic_archive_pause = 2130841347;
			// aapt resource value: 0x7F020F04
			public const int ic_archive_play = 2130841348;
			// aapt resource value: 0x7F020F05
			public const int ic_focus_auto = 2130841349;
			// aapt resource value: 0x7F020F06
			public const int ic_focus_far = 2130841350;
			// aapt resource value: 0x7F020F07
			public const int ic_focus_near = 2130841351;
			// aapt resource value: 0x7F020F08
			public const int ic_ptz = 2130841352;
			// aapt resource value: 0x7F020F09
			public const int ic_ptz_home = 2130841353;
			// aapt resource value: 0x7F020F0A
			public const int ic_ptz_move_to = 2130841354;
			// aapt resource value: 0x7F020F0B
			public const int ic_ptz_presets = 2130841355;
			// aapt resource value: 0x7F020F0C
			public const int ic_realtime = 2130841356;
			// aapt resource value: 0x7F020F0D
			public const int ic_screenshot = 2130841357;
			// aapt resource value: 0x7F020F0E
			public const int ic_user_scenarios = 2130841358;
			// aapt resource value: 0x7F020F20
			public const int ic_quality = 2130841376;
		}
		public partial class Layout
		{
			// aapt resource value: 0x7F030000
			public const int activity_fullscreen = 2130903040;
			// aapt resource value: 0x7F030001
			public const int CameraFrame = 2130903041;
			// aapt resource value: 0x7F030002
			public const int FragmentConnectedCameraScenarios = 2130903042;
			// aapt resource value: 0x7F030003
			public const int grid_multipicture_1x1 = 2130903043;
			// aapt resource value: 0x7F030004
			public const int grid_multipicture_2x2 = 2130903044;
			// aapt resource value: 0x7F030005
			public const int grid_multipicture_3x3 = 2130903045;
			// aapt resource value: 0x7F030006
			public const int grid_multipicture_4x4 = 2130903046;
			// aapt resource value: 0x7F030007
			public const int grid_multipicture_5 = 2130903047;
			// aapt resource value: 0x7F030008
			public const int grid_multipicture_5x1 = 2130903048;
			// aapt resource value: 0x7F030009
			public const int grid_multipicture_6x6 = 2130903049;
			// aapt resource value: 0x7F03000A
			public const int grid_multipicture_8x8 = 2130903050;
			// aapt resource value: 0x7F03000B
			public const int ItemFrameExpandable = 2130903051;
			// aapt resource value: 0x7F03000C
			public const int ItemFrameExtended = 2130903052;
			// aapt resource value: 0x7F03000D
			public const int ItemFrameSimple = 2130903053;
			// aapt resource value: 0x7F03000E
			public const int ItemFrameSpinner = 2130903054;
			// aapt resource value: 0x7F03000F
			public const int Loading_control = 2130903055;
			// aapt resource value: 0x7F030010
			public const int log_list_item = 2130903056;
			// aapt resource value: 0x7F030011
			public const int multipicture_view = 2130903057;
			// aapt resource value: 0x7F030012
			public const int preference_layout = 2130903058;
			// aapt resource value: 0x7F030013
			public const int preference_layout_with_switch = 2130903059;
			// aapt resource value: 0x7F030014
			public const int preference_layout_with_switch_and_text = 2130903060;
			// aapt resource value: 0x7F030015
			public const int preference_picker_dialog = 2130903061;
			// aapt resource value: 0x7F030016
			public const int preference_widget_digit = 2130903062;
			// aapt resource value: 0x7F030017
			public const int RatingReviewAlertDialogue = 2130903063;
			// aapt resource value: 0x7F030018
			public const int scrollable_multipicture_layout = 2130903064;
			// aapt resource value: 0x7F030019
			public const int Tabbar = 2130903065;
			// aapt resource value: 0x7F03001A
			public const int toast = 2130903066;
			// aapt resource value: 0x7F03001B
			public const int Toolbar = 2130903067;
			// aapt resource value: 0x7F030F00
			public const int bottom_sheet_item = 2130906880;
			// aapt resource value: 0x7F030F01
			public const int fullscreen_archive_toolbar = 2130906881;
			// aapt resource value: 0x7F030F02
			public const int fullscreen_ptz_toolbar = 2130906882;
			// aapt resource value: 0x7F030F03
			public const int fullscreen_realtime_toolbar = 2130906883;
			// aapt resource value: 0x7F030F20
			public const int FragmentStreamTypes = 2130906912;
		}
		public partial class String
		{
			// aapt resource value: 0x7F040000
			public const int app_name = 2130968576;
			// aapt resource value: 0x7F040001
			public const int default_notification_channel_description = 2130968577;
			// aapt resource value: 0x7F040002
			public const int default_notification_channel_id = 2130968578;
		}
		public partial class Style
		{
			// aapt resource value: 0x7F050000
			public const int AppTheme_PopupMenuOverlapAnchor = 2131034112;
			// aapt resource value: 0x7F050001
			public const int FullscreenTheme = 2131034113;
			// aapt resource value: 0x7F050002
			public const int MainTheme = 2131034114;
			// aapt resource value: 0x7F050003
			public const int OverflowMenu = 2131034115;
			// aapt resource value: 0x7F050004
			public const int PopupMenuStyle = 2131034116;
			// aapt resource value: 0x7F050005
			public const int ProgressDialogStyle = 2131034117;
		}
		public partial class Color
		{
			// aapt resource value: 0x7F060000
			public const int cell_background = 2131099648;
			// aapt resource value: 0x7F060001
			public const int colorAccent = 2131099649;
			// aapt resource value: 0x7F060002
			public const int colorPrimary = 2131099650;
			// aapt resource value: 0x7F060003
			public const int colorPrimaryDark = 2131099651;
			// aapt resource value: 0x7F060004
			public const int player_frame_background = 2131099652;
			// aapt resource value: 0x7F060005
			public const int surface_view_color = 2131099653;
			// aapt resource value: 0x7F0600A2
			public const int tintable_button_pressed = 2131099810;
		}
		public partial class Id
		{
			// aapt resource value: 0x7F070000
			public const int bottom_bar_container = 2131165184;
			// aapt resource value: 0x7F070001
			public const int button_delete_push_notification = 2131165185;
			// aapt resource value: 0x7F070002
			public const int button_go_to_archive = 2131165186;
			// aapt resource value: 0x7F070003
			public const int button_go_to_realtime = 2131165187;
			// aapt resource value: 0x7F070004
			public const int camera_title = 2131165188;
			// aapt resource value: 0x7F070005
			public const int cardview_content = 2131165189;
			// aapt resource value: 0x7F070006
			public const int channel_info = 2131165190;
			// aapt resource value: 0x7F070007
			public const int ConnectedCameraTitle = 2131165191;
			// aapt resource value: 0x7F070008
			public const int connecting_cancel_button = 2131165192;
			// aapt resource value: 0x7F070009
			public const int connecting_header = 2131165193;
			// aapt resource value: 0x7F07000A
			public const int container_details = 2131165194;
			// aapt resource value: 0x7F07000B
			public const int container_favourites = 2131165195;
			// aapt resource value: 0x7F07000C
			public const int current_date_text_view = 2131165196;
			// aapt resource value: 0x7F07000D
			public const int Description = 2131165197;
			// aapt resource value: 0x7F07000E
			public const int DeveloperFeedback = 2131165198;
			// aapt resource value: 0x7F07000F
			public const int DeveloperFeedbackLayout = 2131165199;
			// aapt resource value: 0x7F070010
			public const int DontAskAgain = 2131165200;
			// aapt resource value: 0x7F070011
			public const int FiveStar = 2131165201;
			// aapt resource value: 0x7F070012
			public const int FourStar = 2131165202;
			// aapt resource value: 0x7F070013
			public const int grid_checkbox = 2131165203;
			// aapt resource value: 0x7F070014
			public const int grid_description = 2131165204;
			// aapt resource value: 0x7F070015
			public const int grid_image_view = 2131165205;
			// aapt resource value: 0x7F070016
			public const int grid_popup_menu_button = 2131165206;
			// aapt resource value: 0x7F070017
			public const int grid_title = 2131165207;
			// aapt resource value: 0x7F070018
			public const int grids_list = 2131165208;
			// aapt resource value: 0x7F070019
			public const int grids_selection_panel = 2131165209;
			// aapt resource value: 0x7F07001A
			public const int Icon = 2131165210;
			// aapt resource value: 0x7F07001B
			public const int image_search = 2131165211;
			// aapt resource value: 0x7F07001C
			public const int item_frame_image = 2131165212;
			// aapt resource value: 0x7F07001D
			public const int item_frame_text_placeholder = 2131165213;
			// aapt resource value: 0x7F07001E
			public const int item_progress_bar = 2131165214;
			// aapt resource value: 0x7F07001F
			public const int layout_widget = 2131165215;
			// aapt resource value: 0x7F070020
			public const int ListCameraScenarios = 2131165216;
			// aapt resource value: 0x7F070021
			public const int loading_indicator_progress_bar = 2131165217;
			// aapt resource value: 0x7F070022
			public const int LogListItemSenderName = 2131165218;
			// aapt resource value: 0x7F070023
			public const int LogListItemSubjectName = 2131165219;
			// aapt resource value: 0x7F070024
			public const int LogListItemText = 2131165220;
			// aapt resource value: 0x7F070025
			public const int LogListItemTimestamp = 2131165221;
			// aapt resource value: 0x7F070026
			public const int Message = 2131165222;
			// aapt resource value: 0x7F070027
			public const int messageBody = 2131165223;
			// aapt resource value: 0x7F070028
			public const int messageChannel = 2131165224;
			// aapt resource value: 0x7F070029
			public const int messageDate = 2131165225;
			// aapt resource value: 0x7F07002A
			public const int messageSender = 2131165226;
			// aapt resource value: 0x7F07002B
			public const int messageTime = 2131165227;
			// aapt resource value: 0x7F07002C
			public const int Name = 2131165228;
			// aapt resource value: 0x7F07002D
			public const int next_date_text_view = 2131165229;
			// aapt resource value: 0x7F07002E
			public const int OneStar = 2131165230;
			// aapt resource value: 0x7F07002F
			public const int option_archive_speed_0_25 = 2131165231;
			// aapt resource value: 0x7F070030
			public const int option_archive_speed_0_5 = 2131165232;
			// aapt resource value: 0x7F070031
			public const int option_archive_speed_1 = 2131165233;
			// aapt resource value: 0x7F070032
			public const int option_archive_speed_2 = 2131165234;
			// aapt resource value: 0x7F070033
			public const int option_archive_speed_3 = 2131165235;
			// aapt resource value: 0x7F070034
			public const int option_archive_speed_4 = 2131165236;
			// aapt resource value: 0x7F070035
			public const int option_archive_speed_5 = 2131165237;
			// aapt resource value: 0x7F070036
			public const int option_archive_speed_min = 2131165238;
			// aapt resource value: 0x7F070037
			public const int option_choose_archive_date = 2131165239;
			// aapt resource value: 0x7F070038
			public const int option_speed_fixed = 2131165240;
			// aapt resource value: 0x7F070039
			public const int option_toggle_sound = 2131165241;
			// aapt resource value: 0x7F07003A
			public const int panel_grid_name = 2131165242;
			// aapt resource value: 0x7F07003B
			public const int panel_grid_thumbnail = 2131165243;
			// aapt resource value: 0x7F07003C
			public const int panel_grid_view_container = 2131165244;
			// aapt resource value: 0x7F07003D
			public const int previous_date_text_view = 2131165245;
			// aapt resource value: 0x7F07003E
			public const int RatingReviewCancel = 2131165246;
			// aapt resource value: 0x7F07003F
			public const int RatingReviewDone = 2131165247;
			// aapt resource value: 0x7F070040
			public const int RecyclerItemLayout = 2131165248;
			// aapt resource value: 0x7F070041
			public const int RecyclerViewUserScenarios = 2131165249;
			// aapt resource value: 0x7F070042
			public const int root = 2131165250;
			// aapt resource value: 0x7F070043
			public const int scrollable_multipicture_cameras_recycler = 2131165251;
			// aapt resource value: 0x7F070044
			public const int server_autoconnect_indicator = 2131165252;
			// aapt resource value: 0x7F070045
			public const int server_description = 2131165253;
			// aapt resource value: 0x7F070046
			public const int server_popup_menu_button = 2131165254;
			// aapt resource value: 0x7F070047
			public const int server_title = 2131165255;
			// aapt resource value: 0x7F070048
			public const int snackbar_text = 2131165256;
			// aapt resource value: 0x7F070049
			public const int SpinnerIcon = 2131165257;
			// aapt resource value: 0x7F07004A
			public const int SubName = 2131165258;
			// aapt resource value: 0x7F07004B
			public const int text = 2131165259;
			// aapt resource value: 0x7F07004C
			public const int TextAction = 2131165260;
			// aapt resource value: 0x7F07004D
			public const int ThreeStar = 2131165261;
			// aapt resource value: 0x7F07004E
			public const int time_Indicator = 2131165262;
			// aapt resource value: 0x7F07004F
			public const int time_indicator_text_view = 2131165263;
			// aapt resource value: 0x7F070050
			public const int time_tv = 2131165264;
			// aapt resource value: 0x7F070051
			public const int timeline_strip = 2131165265;
			// aapt resource value: 0x7F070052
			public const int timeline_view = 2131165266;
			// aapt resource value: 0x7F070053
			public const int Title = 2131165267;
			// aapt resource value: 0x7F070054
			public const int toolbar = 2131165268;
			// aapt resource value: 0x7F070055
			public const int toolbar_container = 2131165269;
			// aapt resource value: 0x7F070056
			public const int tv_push_log_section_title = 2131165270;
			// aapt resource value: 0x7F070057
			public const int tv_push_notification_body = 2131165271;
			// aapt resource value: 0x7F070058
			public const int tv_push_notification_channel_name = 2131165272;
			// aapt resource value: 0x7F070059
			public const int tv_push_notification_date = 2131165273;
			// aapt resource value: 0x7F07005A
			public const int tv_push_notification_server_name = 2131165274;
			// aapt resource value: 0x7F07005B
			public const int TwoStar = 2131165275;
			// aapt resource value: 0x7F07005C
			public const int viewed_indicator = 2131165276;
			// aapt resource value: 0x7F07005D
			public const int viewpager = 2131165277;
			// aapt resource value: 0x7F07005E
			public const int widget_digit_text_view = 2131165278;
			// aapt resource value: 0x7F07005F
			public const int WidgetSwitch = 2131165279;
			// aapt resource value: 0x7F070F00
			public const int button_archive = 2131169024;
			// aapt resource value: 0x7F070F01
			public const int button_archive_backward = 2131169025;
			// aapt resource value: 0x7F070F02
			public const int button_archive_forward = 2131169026;
			// aapt resource value: 0x7F070F03
			public const int button_archive_pause = 2131169027;
			// aapt resource value: 0x7F070F04
			public const int button_ptz = 2131169028;
			// aapt resource value: 0x7F070F05
			public const int button_ptz_focus_auto = 2131169029;
			// aapt resource value: 0x7F070F06
			public const int button_ptz_focus_far = 2131169030;
			// aapt resource value: 0x7F070F07
			public const int button_ptz_focus_near = 2131169031;
			// aapt resource value: 0x7F070F08
			public const int button_ptz_go_home = 2131169032;
			// aapt resource value: 0x7F070F09
			public const int button_ptz_move_to = 2131169033;
			// aapt resource value: 0x7F070F0A
			public const int button_ptz_presets = 2131169034;
			// aapt resource value: 0x7F070F0B
			public const int button_realtime = 2131169035;
			// aapt resource value: 0x7F070F0C
			public const int button_screenshot = 2131169036;
			// aapt resource value: 0x7F070F0D
			public const int button_user_scenarios = 2131169037;
			// aapt resource value: 0x7F070F0E
			public const int ptz_manipulators_container = 2131169038;
			// aapt resource value: 0x7F070F0F
			public const int timeline_view_container = 2131169039;
			// aapt resource value: 0x7F070F20
			public const int button_quality = 2131169056;
			// aapt resource value: 0x7F070F21
			public const int ListStreamTypes = 2131169057;
			// aapt resource value: 0x7F070F22
			public const int RecyclerViewStreamTypes = 2131169058;
			// aapt resource value: 0x7F070F23
			public const int StreamTypesTitle = 2131169059;
		}
		public partial class Menu
		{
			// aapt resource value: 0x7F080000
			public const int fullscreen_archive_menu = 2131230720;
			// aapt resource value: 0x7F080001
			public const int fullscreen_realtime_menu = 2131230721;
		}
		public partial class Styleable
		{
			public static int[] IndeterminateCheckable = new int[] { 2130771968 };
			// aapt resource value: 0
			public const int IndeterminateCheckable_state_indeterminate = 0;
		}
	}
}
#pragma warning restore 1591
