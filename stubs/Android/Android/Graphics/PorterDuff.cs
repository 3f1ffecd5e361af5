// Stand-in for Mono.Android's Android.Graphics.PorterDuff: the blend modes.
namespace Android.Graphics
{
	public partial class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			Mode(string name) { Name = name; }

			public string Name { get; }

			public static Mode Clear { get; } = new Mode("CLEAR");
			public static Mode Src { get; } = new Mode("SRC");
			public static Mode Dst { get; } = new Mode("DST");
			public static Mode SrcOver { get; } = new Mode("SRC_OVER");
			public static Mode DstOver { get; } = new Mode("DST_OVER");
			public static Mode SrcIn { get; } = new Mode("SRC_IN");
			public static Mode DstIn { get; } = new Mode("DST_IN");
			public static Mode SrcOut { get; } = new Mode("SRC_OUT");
			public static Mode DstOut { get; } = new Mode("DST_OUT");
			public static Mode SrcAtop { get; } = new Mode("SRC_ATOP");
			public static Mode DstAtop { get; } = new Mode("DST_ATOP");
			public static Mode Multiply { get; } = new Mode("MULTIPLY");
			public static Mode Screen { get; } = new Mode("SCREEN");

			public override string ToString() => Name;
		}
	}
}
