// Stand-in for Mono.Android's Android.Views.Gravity: the gravity constants' holder.
namespace Android.Views
{
	public partial class Gravity : Java.Lang.Object
	{
		public const int Start = 8388611;
		public const int End = 8388613;
		public const int Center = 17;
	}
}
