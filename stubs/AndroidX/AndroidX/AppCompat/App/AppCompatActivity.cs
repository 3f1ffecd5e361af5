// Stand-in for AndroidX.AppCompat's AppCompatActivity (minimal, written by droid-forms for
// FormsAppCompatActivity until droid-libs' fuller one): an activity; no action bar is drawn.
namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : global::Android.App.Activity
	{
	}
}
