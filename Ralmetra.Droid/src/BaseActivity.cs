/*
 * Every activity deriving from this publishes the reset request for stateful dependencies right
 * after base creation.
 */
using Android.OS;
using AndroidX.AppCompat.App;

namespace Ralmetra.Droid
{
    public class BaseActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState) 
        {
            base.OnCreate(savedInstanceState);
            Events.AppEvents.ResetStateFullDependenciesRequest.Publish();
        }
    }
}
