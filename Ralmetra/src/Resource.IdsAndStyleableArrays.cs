// The ids of the older app's R class that its code reads and that the designer pieces (Resource*.Designer.cs) lack,
// and the Styleable arrays that Resource.Styleable.Designer.cs assigns without declaring them.
namespace Ralmetra
{
	public partial class Resource
	{
		// Ids the pieces lack: numbered after the pieces' last id of the same kind.
		public partial class Id
		{
			public const int DialogOkOkButton = 2131428105;
			public const int DialogOkCancelCancelButton = 2131428106;
		}

		// Styles: the pieces give none (Resource.StyleXml.Designer.cs' Style is empty); 0x7f0c is a kind number the pieces leave free.
		public partial class Style
		{
			public const int TransparentDialogTheme = 2131492864;
		}

		public partial class Styleable
		{
			public static int[] ActionBar;
			public static int[] ActionBarLayout;
			public static int[] ActionMenuItemView;
			public static int[] ActionMode;
			public static int[] ActivityChooserView;
			public static int[] AlertDialog;
			public static int[] AppBarLayout;
			public static int[] AppBarLayoutStates;
			public static int[] AppBarLayout_Layout;
			public static int[] AppCompatImageView;
			public static int[] AppCompatSeekBar;
			public static int[] AppCompatTextHelper;
			public static int[] AppCompatTextView;
			public static int[] AppCompatTheme;
			public static int[] ArcProgress;
			public static int[] AspectRatioImageView;
			public static int[] BottomNavigationView;
			public static int[] BottomSheetBehavior_Layout;
			public static int[] ButtonBarLayout;
			public static int[] CardView;
			public static int[] CatalogueListView;
			public static int[] CirclePageIndicator;
			public static int[] CircleProgress;
			public static int[] CollapsingToolbarLayout;
			public static int[] CollapsingToolbarLayout_Layout;
			public static int[] ColorStateListItem;
			public static int[] CompoundButton;
			public static int[] CoordinatorLayout;
			public static int[] CoordinatorLayout_Layout;
			public static int[] CustomCheckBox;
			public static int[] CustomEditView;
			public static int[] CustomTextView;
			public static int[] CustomViewPager;
			public static int[] DesignTheme;
			public static int[] DonutProgress;
			public static int[] DrawerArrowToggle;
			public static int[] FloatingActionButton;
			public static int[] FloatingActionButton_Behavior_Layout;
			public static int[] FlowLayout;
			public static int[] FlowLayout_LayoutParams;
			public static int[] FontFamily;
			public static int[] FontFamilyFont;
			public static int[] ForegroundLinearLayout;
			public static int[] ImageProgressButton;
			public static int[] ImageTextButton;
			public static int[] LinePageIndicator;
			public static int[] LinearLayoutCompat;
			public static int[] LinearLayoutCompat_Layout;
			public static int[] ListPopupWindow;
			public static int[] MDRootLayout;
			public static int[] MaterialProgressBar;
			public static int[] MenuGroup;
			public static int[] MenuItem;
			public static int[] MenuView;
			public static int[] NavigationView;
			public static int[] PopupWindow;
			public static int[] PopupWindowBackgroundState;
			public static int[] Preference;
			public static int[] RecycleListView;
			public static int[] RecyclerView;
			public static int[] ScrimInsetsFrameLayout;
			public static int[] ScrollingViewBehavior_Layout;
			public static int[] SearchView;
			public static int[] SnackbarLayout;
			public static int[] Spinner;
			public static int[] Switch;
			public static int[] SwitchCompat;
			public static int[] TabItem;
			public static int[] TabLayout;
			public static int[] TextAppearance;
			public static int[] TextInputLayout;
			public static int[] Themes;
			public static int[] TitlePageIndicator;
			public static int[] Toolbar;
			public static int[] UnderlinePageIndicator;
			public static int[] View;
			public static int[] ViewBackgroundHelper;
			public static int[] ViewPagerIndicator;
			public static int[] ViewStubCompat;
		}
	}
}
