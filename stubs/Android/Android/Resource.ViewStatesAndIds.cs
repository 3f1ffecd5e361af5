// Stand-in for Mono.Android's Android.Resource (the older app's): the platform's view states, list, spinner and tab ids and
// layouts, its black and transparent colours, and its info icon, with the platform's values.
namespace Android
{
	public partial class Resource
	{
		public partial class Attribute
		{
			public const int StateFocused = 0x0101009c;
			public const int StatePressed = 0x010100a7;
			public const int StateSelected = 0x010100a1;
		}

		public partial class Id
		{
			public const int Icon = 0x01020006;
			public const int List = 0x0102000a;
			public const int TabContent = 0x01020011;
			public const int TabHost = 0x01020012;
			public const int Tabs = 0x01020013;
			public const int Text1 = 0x01020014;
			public const int Title = 0x01020016;
		}

		public partial class Layout
		{
			public const int SimpleListItem1 = 0x01090003;
			public const int SimpleSpinnerItem = 0x01090008;
			public const int SimpleSpinnerDropDownItem = 0x01090009;
		}

		public partial class Color
		{
			public const int Transparent = 0x01060000;
			public const int Black = 0x0106000c;
		}

		public partial class Drawable
		{
			public const int IcDialogInfo = 0x0108009b;
		}
	}
}
