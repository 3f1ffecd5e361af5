/*
 * Base for dialog-style activities that ties two watchers to the Android lifecycle. The keyboard
 * watcher is created with the activity, follows its pause and resume, and is disposed on destroy.
 * The inset watcher starts on each start and stops on stop, or already at pause when the activity
 * is finishing. Resume also registers the activity with the analytics client.
 */
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Android.App;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Droid.Dialogs;

public abstract class DialogActivity : BaseActivity
{
    private DroidActivityInsetWatcher _droidActivityInsetWatcher;

    private DroidActivityKeyboardWatcher _droidActivityKeyboardWatcher;

    public virtual int DialogContainerId => Resource.Id.dialog_container;

    public abstract void CloseViewWithoutSync();

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Both watchers are created here, so every later callback relies on OnCreate having run
        // first, which Android guarantees.
        _droidActivityKeyboardWatcher = new DroidActivityKeyboardWatcher(this);
        _droidActivityInsetWatcher = new DroidActivityInsetWatcher();
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
        this.LogDebug("OnSaveInstanceState");
        base.OnSaveInstanceState(outState);
    }

    protected override void OnStart()
    {
        _droidActivityInsetWatcher.Start(this);
        base.OnStart();
    }

    protected override void OnPause()
    {
        if (IsFinishing)
        {
            _droidActivityInsetWatcher.Stop();
        }

        base.OnPause();
        _droidActivityKeyboardWatcher.OnPause();
    }

    protected override void OnStop()
    {
        _droidActivityInsetWatcher.Stop();
        base.OnStop();
    }

    protected override void OnDestroy()
    {
        _droidActivityKeyboardWatcher.Dispose();
        base.OnDestroy();
    }

    protected override void OnResume()
    {
        DroidAnalyticsClient.Instance.SetActivity(this);
        base.OnResume();
        _droidActivityKeyboardWatcher.OnResume();
    }
}
