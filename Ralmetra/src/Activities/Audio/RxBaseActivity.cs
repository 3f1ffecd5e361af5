using System;
using System.Reactive.Disposables;
using Android.OS;
using ReactiveUI;
using Exception = System.Exception;
using Ralmetra.Mobile.UI.ViewModel;
using Ralmetra.Mobile.UI.View;

namespace Ralmetra.Activities.Audio
{
    public abstract class RxBaseActivity : BaseActivity, IView
    {
        public void CloseView()
        {
            this.Finish();
        }
    }

    /// <summary>
    /// This class is to inherit Activitys for any projects - <b>USE {@link #subscriptions}! (subscribe in onCreate or somewhere else and unsubscribe on onDestroy or something else).</b>
    /// </summary>
    public abstract class RxBaseActivity<T> : RxBaseActivity, IViewFor<T>
        where T: class, IRxViewModel
    {
        private CompositeDisposable _subscriptions;

        private T _viewModel;
        public T ViewModel
        {
            get => _viewModel;
            set => _viewModel = value;
        }

        object IViewFor.ViewModel
        {
            get => _viewModel;
            // A direct cast, so assigning an object that is not a T throws InvalidCastException.
            set => _viewModel = (T)value;
        }

        protected override void OnCreate(Bundle bundle)
        {
            // A new set is created in OnCreate unless one already exists, because OnDestroy
            // disposes the old one and sets it to null.
            if (_subscriptions == null)
                _subscriptions = new CompositeDisposable();
            BlackBox.LogEvent("{0} OnCreate", GetType().ToString());
            base.OnCreate(bundle);
        }

        protected void AddSubscription(IDisposable subscription)
        {
            // A new set is created lazily if AddSubscription is called before OnCreate or after
            // OnDestroy. A set created after OnDestroy is only disposed by a later OnDestroy.
            if (_subscriptions == null)
                _subscriptions = new CompositeDisposable();
            _subscriptions.Add(subscription);
        }

        protected override void OnDestroy()
        {
            BlackBox.LogEvent("{0} OnDestroy", GetType().ToString());
            if (_subscriptions != null)
            {
                // A disposed CompositeDisposable would dispose anything added to it immediately,
                // so the field is cleared to null instead of being reused.
                _subscriptions.Dispose();
                _subscriptions = null;
            }
            base.OnDestroy();
        }

        protected override void OnResume()
        {
            BlackBox.LogEvent("{0} OnResume", GetType().ToString());
            base.OnResume();
            // The view model is notified after the base resume and notified of leaving after the
            // base pause. Both calls are skipped when ViewModel is null.
            ViewModel?.OnNavigatedTo();
        }

        protected override void OnPause()
        {
            BlackBox.LogEvent("{0} OnPause", GetType().ToString());
            base.OnPause();
            ViewModel?.OnNavigatedFrom();
        }
    }
}
