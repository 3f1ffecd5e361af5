// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.Priority: how soon a load runs (kept; loads here
// run in the order they are asked for).
namespace Bumptech.Glide
{
	public sealed partial class Priority : Java.Lang.Object
	{
		Priority(string name)
		{
			Name = name;
		}

		public static Priority Immediate { get; } = new Priority("IMMEDIATE");
		public static Priority High { get; } = new Priority("HIGH");
		public static Priority Normal { get; } = new Priority("NORMAL");
		public static Priority Low { get; } = new Priority("LOW");

		public string Name { get; }
	}
}
