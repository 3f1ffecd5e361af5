// Stand-in for Mono.Android's Android.Content.Res.Resources (the older app's members): the system's
// resources, one instance with the default display metrics.
namespace Android.Content.Res
{
	public partial class Resources
	{
		static Resources _system;

		public static Resources System => _system ??= new Resources(null);
	}
}
