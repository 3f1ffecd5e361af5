// Part of the Mono.Android stand-in for Android.Content.ComponentName: a name made from a Java class.
namespace Android.Content
{
	public partial class ComponentName
	{
		public ComponentName(Context packageContext, Java.Lang.Class cls) : this(packageContext, cls.Type)
		{
		}
	}
}
