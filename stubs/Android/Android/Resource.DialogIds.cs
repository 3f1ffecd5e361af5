// Stand-in for Mono.Android's Android.Resource (continued): the platform's dialog icon and button texts, with
// the platform's values.
namespace Android
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int IcDialogAlert = 0x01080027;
		}

		public partial class String
		{
			public const int Cancel = 0x01040000;
			public const int Ok = 0x0104000a;
		}
	}
}
