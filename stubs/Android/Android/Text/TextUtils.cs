// Stand-in for Mono.Android's Android.Text.TextUtils: text helpers and the ellipsis places.
namespace Android.Text
{
	public partial class TextUtils : Java.Lang.Object
	{
		public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);

		public sealed class TruncateAt : Java.Lang.Object
		{
			TruncateAt(string name) { Name = name; }

			public string Name { get; }

			public static TruncateAt Start { get; } = new TruncateAt("START");
			public static TruncateAt Middle { get; } = new TruncateAt("MIDDLE");
			public static TruncateAt End { get; } = new TruncateAt("END");
			public static TruncateAt Marquee { get; } = new TruncateAt("MARQUEE");

			public override string ToString() => Name;
		}
	}
}
