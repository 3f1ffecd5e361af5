/*
 * Shows a week of reading statistics: a seven-bar histogram of minutes per day, the average
 * reading speed in words per minute, and the average daily minutes. Captions are set on every
 * resume. Refresh, called once from OnActivityCreated and again by the parent screen, queries
 * TimeStatsInfo on a background task. It then posts the results to the UI thread and drives the
 * histogram animation with 50 delayed steps.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db.Documents;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
    public class MainScreenStatisticsFragment : BaseFragment
    {
        public new const string Tag = "MainScreenStatisticsFragment";

        /// <summary>
        /// Every view accessor is null-safe on View. It gives null before OnCreateView and after
        /// the view is destroyed.
        /// </summary>
        protected Histogram Histogram => View?.FindViewById<Histogram>(Resource.Id.fragment_mainscreen_statistics_histogram);
        protected TextView WeekMinutesAvg => View?.FindViewById<TextView>(Resource.Id.fragment_mainscreen_statistics_weekminutesavg);
        protected TextView WordsDeclination => View?.FindViewById<TextView>(Resource.Id.fragment_mainscreen_statistics_wordsdeclination);
        protected TextView WordsPerMinuteAvg => View?.FindViewById<TextView>(Resource.Id.fragment_mainscreen_statistics_wordsperminuteavg);
        protected TextView StatisticsThisWeekYouReadAvgCaption => View?.FindViewById<TextView>(Resource.Id.fragment_mainscreen_statistics_thisweekyouread);
        protected TextView MinCaption => View?.FindViewById<TextView>(Resource.Id.fragment_mainscreen_statistics_min);
        protected TextView DailyCaption => View?.FindViewById<TextView>(Resource.Id.fragment_mainscreen_statistics_daily);
        protected TextView PerMinuteCaption => View?.FindViewById<TextView>(Resource.Id.fragment_mainscreen_statistics_perminute);

        public MainScreenStatisticsFragment() { }
        public MainScreenStatisticsFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The flag is cleared for each new view, so delayed animation steps posted by later
            // Refresh calls are allowed to run.
            _isViewDestroyed = false;
            return inflater.Inflate(Resource.Layout.fragment_mainscreen_statistics, container, false);
        }

        public override void OnResume()
        {
            base.OnResume();

            // These captions are dereferenced without a null check, so this relies on the view
            // existing by resume time.
            StatisticsThisWeekYouReadAvgCaption.Text = StringResources.StatisticsThisWeekYouReadAvg;
            MinCaption.Text = StringResources.MinutesShort;
            DailyCaption.Text = StringResources.StatisticsDaily;
            PerMinuteCaption.Text = StringResources.StatisticsPerMinute;
        }

        public override void OnActivityCreated(Bundle p0)
        {
            base.OnActivityCreated(p0);
            Refresh();
        }

        public void Refresh()
        {
            // The statistics queries run off the UI thread; only the finished numbers cross back
            // to it.
            Task.Factory.StartNew(() =>
            {
                int[] readTimes = new int[7];
                // Slots are filled from the oldest day to the most recent: i=7 writes slot 0, and
                // i=1 writes slot 6.
                for (int i = 7; i > 0; i--)
                {
                    var seconds = TimeStatsInfo.TotalReadTimeSecondsInDayBefore(i);
                    // Integer division drops partial minutes, so 119 seconds becomes 1.
                    var min = seconds / 60 ;
                    readTimes[7 - i] = min;
                }

                int wpm = TimeStatsInfo.GetAverageWordSpeedPerMinuteInLastWeek();
                // Speeds above 1200 are shown as 1200.
                wpm = Math.Min(1200, wpm);

                // Dividing by 60.0 and then casting truncates toward zero: 150 seconds gives 2.5,
                // which is shown as 2.
                int weekMinutesAvg = (int) (TimeStatsInfo.GetAverageReadTimeSecondsInLastWeek() / 60.0);
                
                // Activity is null once the fragment is detached, and then the whole UI update is
                // skipped.
                Activity?.RunOnUiThread(() => {
                    // Only the histogram is checked. If it exists, the text views from the same
                    // layout are assumed to exist too.
                    if (Histogram == null)
                    {
                        return;
                    }
                    Histogram.CurrentDayOfWeek = DateTime.Now.DayOfWeek;
                    for (var i = 0; i < readTimes.Length; i++)
                        Histogram[i] = readTimes[i];

                    WordsPerMinuteAvg.Text = wpm.ToString();
                    // The capped wpm value is passed, so the word form matches the number
                    // displayed.
                    WordsDeclination.Text = IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("word_", wpm);
                    WeekMinutesAvg.Text = weekMinutesAvg.ToString();

                    Histogram.InitialWithAnimation(Activity);
                    
                    // Run all 50 steps -- because animation is broken
                    using (var h = new Handler())
                    {
                        // Step i fires i×20 ms after posting, from 20 ms up to 1000 ms, so all 50
                        // steps finish in about one second.
                        for (int i = 1; i <= 50; i++)
                            h.PostDelayed(() =>
                            {
                                // A step that fires after the view is destroyed does nothing.
                                // Histogram?. also covers a view that has not been replaced yet.
                                if( !_isViewDestroyed)
                                    Histogram?.NextStep();
                            }, i * 20);
                    } 
                });

            });
        }
    }
}
