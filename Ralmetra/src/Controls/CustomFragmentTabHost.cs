using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;

namespace Ralmetra.Controls
{
    /// <summary>
    /// Fragment tab host that holds tab changes back while its activity is not in front (a fragment
    /// transaction after the state is saved is not allowed): the change is remembered in
    /// RequireTabChange and made once the activity lets tabs change again.
    /// </summary>
    public class CustomFragmentTabHost : FragmentTabHost
    {
        public CustomFragmentTabHost(Context context) : base(context) { }

        public CustomFragmentTabHost(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected CustomFragmentTabHost(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Set by the activity: true while it is resumed.
        /// </summary>
        public bool CanTabBeChanged { get; set; }

        /// <summary>
        /// True when a tab change came while tabs could not change and has not been made since.
        /// </summary>
        public bool RequireTabChange { get; private set; }

        public override void OnTabChanged(string tabId)
        {
            if (!CanTabBeChanged)
            {
                RequireTabChange = true;
                return;
            }

            RequireTabChange = false;
            base.OnTabChanged(tabId);
        }
    }
}
