// Stand-in for the Support Library's Android.Support.V4.App.NavUtils: AndroidX's under its older name.
namespace Android.Support.V4.App
{
	public class NavUtils : AndroidX.Core.App.NavUtils
	{
	}
}
