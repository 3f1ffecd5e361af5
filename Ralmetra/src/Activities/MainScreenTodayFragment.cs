/*
 * Shows today's reading minutes on a Clock control whose MaxValue is set to 60. Refresh reads the
 * minute count on a background task and updates the clock on the UI thread, starting it only when
 * the value has changed. The clock is stopped when the fragment stops.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db.Documents;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
    public class MainScreenTodayFragment : BaseFragment
    {
        public new const string Tag = "MainScreenTodayFragment";

        /// <summary>
        /// Looked up on each access; null whenever the fragment has no view.
        /// </summary>
        private Clock ClockControl => View?.FindViewById<Clock>(Resource.Id.fragment_mainscreen_today_clock) as Clock;

        public MainScreenTodayFragment() { }
        public MainScreenTodayFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_mainscreen_today, container, false);
        }

        public override void OnResume()
        {
            base.OnResume();
            // The label is reset on every resume without a null check, so the view must exist.
            View.FindViewById<TextView>(Resource.Id.fragment_mainscreen_today_tlabl).Text = StringResources.Today;
        }

        public override void OnActivityCreated(Bundle p0)
        {
            base.OnActivityCreated(p0);
            // MaxValue is set before the first Refresh, so the first Run already uses this range.
            ClockControl.MaxValue = 60;
            Refresh();
        }

        public void Refresh()
        {
            Task.Factory.StartNew( () => {
                var today = TimeStatsInfo.TodayReadTimeMinutes;
                // If the fragment is detached, Activity is null and the update is dropped.
                Activity?.RunOnUiThread(() =>
                {
                    var c = ClockControl;
                    if (c != null)
                    {
                        // An unchanged value does not restart the clock. If the count was 12 and
                        // is still 12, Run is not called again.
                        if (today != c.Value)
                        {
                            c.Value = today;
                            c.Run();
                        }
                    }

                });
            });
        }

        public override void OnStop()
        {
            base.OnStop();
            
            // Null-safe because the view may already be gone when the fragment stops.
            ClockControl?.Stop();
        }
    }
}
