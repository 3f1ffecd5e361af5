/*
 * Hosts the main screen's top bar and four content panels (subscription, books, statistics, today)
 * as child fragments, each in its own container and found again through its tag. When the activity
 * is created, one transaction adds only the children the child fragment manager does not already
 * hold. On every resume, and whenever this fragment is shown again after being hidden,
 * UpdateFragments asks each content child that is present to reload its data.
 */
using System;
using Android.OS;
using Android.Views;
using Ralmetra.Fragments;
using Fragment = Android.Support.V4.App.Fragment;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
    public class MainScreenFragment : BaseFragment
    {
        public new const string Tag = "MainScreenFragment";

        private bool _isTablet;

        /// <summary>
        /// Each of these properties looks the child up again on every access. It gives null when no
        /// fragment with that tag is attached yet, or when the tagged fragment is of another type.
        /// </summary>
        protected MyRalmetraTopBar MainScreenTopBarFragment => ChildFragmentManager.FindFragmentByTag(MyRalmetraTopBar.Tag) as MyRalmetraTopBar;
        protected MainScreenViewPager MainScreenViewPagerFragment => ChildFragmentManager.FindFragmentByTag(MainScreenViewPager.Tag) as MainScreenViewPager;
        protected MainScreenStatisticsFragment MainScreenStatisticsFragment => ChildFragmentManager.FindFragmentByTag(MainScreenStatisticsFragment.Tag) as MainScreenStatisticsFragment;
        protected MainScreenTodayFragment MainScreenTodayFragment => ChildFragmentManager.FindFragmentByTag(MainScreenTodayFragment.Tag) as MainScreenTodayFragment;
        protected MainScreenBooksFragment MainScreenBooksFragment => ChildFragmentManager.FindFragmentByTag(MainScreenBooksFragment.Tag) as MainScreenBooksFragment;
        protected MainScreenAbonamentFragment MainScreenAbonamentFragment => ChildFragmentManager.FindFragmentByTag(MainScreenAbonamentFragment.Tag) as MainScreenAbonamentFragment;

        public MainScreenFragment() { }
        public MainScreenFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnResume()
        {
            base.OnResume();
            UpdateFragments();
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            // OnHiddenChanged fires when a transaction hides or shows this fragment. Data is
            // reloaded only when it becomes visible, since hidden fragments are not resumed again.
            if (!hidden)
            {
                UpdateFragments();
            }
        }

        /// <summary>
        /// The null-conditional calls skip any child that is not attached yet. The top bar and the
        /// view pager are never refreshed here.
        /// </summary>
        private void UpdateFragments()
        {
            MainScreenAbonamentFragment?.Refresh();
            MainScreenBooksFragment?.UpdateShelf();
            MainScreenStatisticsFragment?.Refresh();
            MainScreenTodayFragment?.Refresh();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager inserts the returned view into
            // the container itself.
            return inflater.Inflate(Resource.Layout.fragment_mainscreen, container, false);
        }

        public override void OnActivityCreated(Bundle p0)
        {
            base.OnActivityCreated(p0);

            // All missing children go into one transaction, so they are attached together.
            var transaction = ChildFragmentManager.BeginTransaction();

            // After a configuration change the manager restores children under the same tags. The
            // null check stops a second copy from being added on top of the restored one.
            if (MainScreenTopBarFragment == null)
            {
                var topBar = new MyRalmetraTopBar();
                transaction.Add(Resource.Id.fragment_mainscreen_topbar_container, topBar, MyRalmetraTopBar.Tag);
            }

            if (MainScreenAbonamentFragment == null)
            {
                var b = new MainScreenAbonamentFragment();
                transaction.Add(Resource.Id.fragment_mainscreen_abonament_container, b, MainScreenAbonamentFragment.Tag);
            }

            if (MainScreenBooksFragment == null)
            {
                var b = new MainScreenBooksFragment();
                transaction.Add(Resource.Id.fragment_mainscreen_books_container, b, MainScreenBooksFragment.Tag);
            }

            if (MainScreenStatisticsFragment == null)
            {
                var b = new MainScreenStatisticsFragment();
                transaction.Add(Resource.Id.fragment_mainscreen_statistics_container, b, MainScreenStatisticsFragment.Tag);
            }

            if (MainScreenTodayFragment == null)
            {
                var b = new MainScreenTodayFragment();
                transaction.Add(Resource.Id.fragment_mainscreen_today_container, b, MainScreenTodayFragment.Tag);
            }

            // Commit is scheduled rather than run at once. Until it runs, the tag lookups above
            // return null and the OnResume that follows skips those children. The statistics and
            // today children call their own Refresh in OnActivityCreated to cover this.
            transaction.Commit();
        }
    }
}
