/*
 * Hosts the main screen's four-page ViewPager with an icon indicator beneath it. The order of the
 * pages depends on the unlimited-access mode and user brand read from Config. While resumed, the
 * fragment listens for unlimited-access changes; when they flip the result between regular and
 * subscription order, the adapter is reordered and the pager jumps to page 0. Selecting a page
 * refreshes it when it is the statistics or today page.
 */
using System;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Util;
using DK.Ostebaronen.Droid.ViewPagerIndicator;
using Ralmetra.Activities;
using Ralmetra.Adapters;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using static Ralmetra.Mobile.Common.Comm.ISyncManager;
using Ralmetra.Reader.Db;
using System.Reactive.Disposables;
using Ralmetra.Mobile.Common.Comm;
using System.Reactive.Linq;
using System.Reactive;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace Ralmetra.Fragments
{
    using Log = Ralmetra.Core.Utils.Diag.Log;
    public class MainScreenViewPager : BaseFragment
    {
        public const string Tag = "MainScreenViewPager";
        /// <summary>
        /// Used for both the adapter's Count and the offscreen limit, so all four pages stay alive.
        /// </summary>
        const int FragmentsCount = 4;

        private int _selectedPage = 0;
        private IconPageIndicator _indicator;
        private MyAdapter _adapter;
        private ViewPager ViewPager => View?.FindViewById<ViewPager>(Resource.Id.AbonamentsViewPager);
        private SerialDisposable _unlimitedStateChangeDisposable = new SerialDisposable();
        /// <summary>
        /// Evaluated from Config on every access, so it always reflects the current mode.
        /// </summary>
        private int[] PagesOrder => ShouldUseRegularPagesOrder() ? RegularPagesOrder : SubscriptionPagesOrder;

        private readonly int[] RegularPagesOrder = new int[] { 0, 1, 2, 3 };
        /// <summary>
        /// The two orders differ only in moving index 0 from first place to last.
        /// </summary>
        private readonly int[] SubscriptionPagesOrder = new int[] { 1, 2, 3, 0 };
        /// <summary>
        /// Captured when the fragment is constructed; HandleUnlimitedAccessChange compares later
        /// readings against it to detect a flip.
        /// </summary>
        private bool _lastShouldUseRegularPagesOrder = ShouldUseRegularPagesOrder();

        public MainScreenViewPager()
        {

        }

        public MainScreenViewPager(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.MainScreenViewPager, container, false);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _indicator = null;
        }

        public override void OnActivityCreated(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The adapter is created and reordered before it is attached to the pager, so the
            // first layout already uses the current order.
            _adapter = new MyAdapter(ChildFragmentManager);
            _adapter.ChangePagesOrder(PagesOrder);

            ViewPager.OffscreenPageLimit = FragmentsCount;
            ViewPager.Adapter = _adapter;

            _indicator = View.FindViewById<IconPageIndicator>(Resource.Id.AbonamentsViewPagerIndicator);
            _indicator.SetViewPager(ViewPager);
            _indicator.PageSelected += PageSelected;
        }

        public override void OnResume()
        {
            base.OnResume();

            var syncManager = IoCContainer.Instance.Resolve<ISyncManager>();
            var scheduleProvider = IoCContainer.Instance.Resolve<IScheduleProvider>();
            // Assigning to the SerialDisposable disposes the previous subscription, so repeated
            // resumes never stack listeners.
            _unlimitedStateChangeDisposable.Disposable = syncManager.ObserveUnlimitedAccessChange()
                .ObserveOn(scheduleProvider.UiScheduler)
                .Subscribe(_ =>
                    {
                        Log.Verbose(Tag, $"[{Tag} {nameof(ISyncManager.ObserveUnlimitedAccessChange)} - adapter is not null {_adapter is object}]");
                        HandleUnlimitedAccessChange();
                    });

            // The immediate check catches changes that happened while the fragment was paused and
            // not listening.
            HandleUnlimitedAccessChange();
        }

        public override void OnPause()
        {
            base.OnPause();

            // Replacing the subscription with Disposable.Empty disposes it, so no updates arrive
            // while paused.
            _unlimitedStateChangeDisposable.Disposable = Disposable.Empty;
        }

        private void PageSelected(object sender, ViewPager.PageSelectedEventArgs args)
        {
            _selectedPage = args.Position;

            // Fetches the fragment for the selected position from the adapter; only the statistics
            // and today pages have a Refresh.
            var item = ViewPager?.Adapter?.InstantiateItem(ViewPager, _selectedPage);

            (item as MainScreenStatisticsFragment)?.Refresh();
            (item as MainScreenTodayFragment)?.Refresh();
        }

        private static bool ShouldUseRegularPagesOrder()
        {
            var unlimitedMode = Config.Instance.GetUnlimitedAccess();
            // Worked cases: None with an empty brand gives regular order, and None with a brand
            // set gives subscription order. AccountDataIncorrect makes both flags false, giving
            // subscription order. Every other mode gives regular order.
            var noBrand = unlimitedMode == UnlimitedAccess.None && string.IsNullOrEmpty(Config.Instance.UserBrand);
            var unlimitedActive = unlimitedMode != UnlimitedAccess.None && unlimitedMode != UnlimitedAccess.AccountDataIncorrect;

            return noBrand || unlimitedActive;
        }

        private void HandleUnlimitedAccessChange()
        {
            // Acts only when the result differs from the last one seen; the stored value is
            // updated before reordering, so the same change is not handled twice.
            if (_lastShouldUseRegularPagesOrder != ShouldUseRegularPagesOrder())
            {
                _lastShouldUseRegularPagesOrder = ShouldUseRegularPagesOrder();
                _adapter?.ChangePagesOrder(PagesOrder);
                ViewPager?.SetCurrentItem(0, true);
            }
        }

        public class MyAdapter : MainScreenFragmentStatePagerAdapter, DK.Ostebaronen.Droid.ViewPagerIndicator.Interfaces.IIconPageAdapter
        {
            private string Tag => this.GetType().ToString();

            public MyAdapter(FragmentManager fm) : base(fm)
            {
            }

            public override int Count => FragmentsCount;

            private readonly Func<Fragment>[] _fragCreators = new Func<Fragment>[]
            {
                () => new MainScreenAbonamentFragment(),
                () => new MainScreenStatisticsFragment(),
                () => new MainScreenTodayFragment(),
                () => new MainScreenBooksFragment(),
            };

            public override Fragment GetItem(int position)
            {
                // Each call builds a new fragment from the creator table; a position past the
                // table returns null.
                return _fragCreators.Length > position ? _fragCreators[position]() : null;
            }

            public int GetIconResId(int index)
            {
                // Every page uses the same indicator icon regardless of index.
                return Resource.Drawable.page_indicator;
            }
        }
    }
}
