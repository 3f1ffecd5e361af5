/*
 * Base for broadcast receivers that act on a support fragment, holding it only by weak reference
 * so a registered receiver does not keep the fragment alive. Subclasses run work through the
 * TryExecute helpers, which call back only while the fragment is reachable and return whether the
 * callback ran.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.IoC;

namespace Ralmetra
{
    public abstract class FragmentBroadcastReceiver<TFragment> : BroadcastReceiver where TFragment : Fragment
    {
        /// <summary>
        /// Set by the fragment constructor; the target can be collected at any time, so it is read
        /// through Fragment.
        /// </summary>
        protected WeakReference<TFragment> _fragment;

        protected TFragment Fragment
        {
            get
            {
                TFragment fragment;
                if (_fragment.TryGetTarget(out fragment))
                {
                    return fragment;
                }

                return null;
            }
        }
        /// <summary>
        /// Resolved from the container on each access rather than stored.
        /// </summary>
        protected IAndroidDialogService DialogService => IoCContainer.Instance.Resolve<IAndroidDialogService>();

        public FragmentBroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }

        public FragmentBroadcastReceiver(TFragment fragment)
        {
            _fragment = new WeakReference<TFragment>(fragment);
        }

        protected bool TryExecute(Action<TFragment> action)
        {
            // A fragment that is being removed is skipped just like a collected one.
            if (Fragment != null && !Fragment.IsRemoving)
            {
                action(Fragment);
                return true;
            }
            return false;
        }

        protected bool TryExecuteActivity<TActivity>(Action<TActivity> action) where TActivity : global::Android.App.Activity
        {
            if (Fragment != null)
            {
                action(Fragment.Activity as TActivity);
                return true;
            }
            return false;
        }

        protected bool TryExecuteApplicationContext(Action<Context> action)
        {
            // Goes through TryExecuteActivity, so false means the fragment could not be reached.
            return TryExecuteActivity<global::Android.App.Activity>(activity =>
            {
                action(activity.ApplicationContext);
            });
        }
    }
}
