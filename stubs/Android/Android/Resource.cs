// Stand-in for Mono.Android's Android.Resource: the platform's own resource ids (android.R) the code names,
// with the platform's values.
namespace Android
{
	public partial class Resource
	{
		public partial class Attribute
		{
			public const int ProgressBarStyleHorizontal = 0x01010078;
			public const int SelectableItemBackground = 0x0101030e;
			public const int StateChecked = 0x010100a0;
			public const int StateEnabled = 0x0101009e;
		}

		public partial class Id
		{
			public const int Content = 0x01020002;
		}
	}
}
