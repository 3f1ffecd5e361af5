using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.Store;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Store;
using ListView = global::Android.Widget.ListView;
using ProgressBar = global::Android.Widget.ProgressBar;
using TextView = global::Android.Widget.TextView;

namespace Ralmetra.Activities
{
    /// <summary>
    /// The unlimited plan's purchase screen, opened for a result (BaseActivity.StartUnlimitedPurchaseActivity):
    /// lists the app store's packages (IStoreService) and buys the one tapped. It closes with Ok once
    /// the store reports the subscription started; a purchase that ends unpaid leaves it open, and
    /// backing out answers Canceled.
    /// </summary>
    [Activity(Name = "ralmetra.activities.UnlimitedPurchaseActivity")]
    public class UnlimitedPurchaseActivity : BaseActivity
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private IStoreService _storeService;
        private List<StorePackage> _packages = new List<StorePackage>();

        public UnlimitedPurchaseActivity()
        {
        }

        public UnlimitedPurchaseActivity(IntPtr ptr, JniHandleOwnership own) : base(ptr, own)
        {
        }

        private ListView PackagesList => FindViewById<ListView>(Resource.Id.Items);
        private ProgressBar Progress => FindViewById<ProgressBar>(Resource.Id.ProgressBar);
        private TextView ErrorText => FindViewById<TextView>(Resource.Id.ErrorText);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (!_initialized)
                return;

            SetContentView(Resource.Layout.Layout_UnlimitedPurchase);
            PackagesList.ItemClick += PackagesList_ItemClick;

            _storeService = IoCContainer.Instance.Resolve<IStoreService>();

            EventsHub.EventsStream<StoreEvents.AvailableProductResultReceived>()
                .Subscribe(e => RunOnUiThread(() => OnPackagesReceived(e.Result)))
                .DisposeWith(_subscriptions);
            EventsHub.EventsStream<StoreEvents.TransactionProcessing>()
                .Subscribe(e => RunOnUiThread(() => ShowProgress(e.InProgress)))
                .DisposeWith(_subscriptions);
            EventsHub.EventsStream<StoreEvents.SubscriptionStarted>()
                .Subscribe(_ => RunOnUiThread(OnSubscriptionStarted))
                .DisposeWith(_subscriptions);

            _storeService.ObserveTransactionQueue();
            ShowProgress(true);
            _storeService.LoadActivePackages();
        }

        protected override void OnDestroy()
        {
            _subscriptions.Dispose();
            _storeService?.StopObservation();
            base.OnDestroy();
        }

        private void OnPackagesReceived(Optional.Option<IEnumerable<StorePackage>, StoreErrorResponse> result)
        {
            ShowProgress(_storeService.IsTransactionInProgress);
            result.Match(
                packages =>
                {
                    _packages = packages.ToList();
                    ErrorText.Visibility = ViewStates.Gone;
                    PackagesList.Adapter = new ArrayAdapter<string>(this, global::Android.Resource.Layout.SimpleListItem1,
                        _packages.Select(package => string.IsNullOrEmpty(package.MainDescription) ? package.Title : package.Title + "\n" + package.MainDescription).ToList());
                },
                error =>
                {
                    _packages = new List<StorePackage>();
                    PackagesList.Adapter = null;
                    ErrorText.Text = error.Status == StoreError.NoNetwork
                        ? StringResources.CatalogueViewNetworkConnectionError
                        : StringResources.AppStore_GeneralError;
                    ErrorText.Visibility = ViewStates.Visible;
                });
        }

        private void PackagesList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (e.Position < 0 || e.Position >= _packages.Count || _storeService.IsTransactionInProgress)
                return;

            _storeService.Buy(_packages[e.Position]);
        }

        private void ShowProgress(bool inProgress)
        {
            Progress.Visibility = inProgress ? ViewStates.Visible : ViewStates.Gone;
        }

        private void OnSubscriptionStarted()
        {
            SetResult(Result.Ok);
            Finish();
        }
    }
}
