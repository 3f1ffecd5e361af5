/*
 * Fragment base that holds a typed view model for ReactiveUI and collects subscriptions in a
 * CompositeDisposable, which is disposed and dropped in OnDestroy.
 */
using System;
using System.Reactive.Disposables;
using Android.App;
using Android.OS;
using Ralmetra.Mobile.UI.ViewModel;
using ReactiveUI;

namespace Ralmetra.Activities.Audio
{
    public class RxBaseFragment<T> : BaseFragment, IViewFor<T>, IActivatableView where T : class, IRxViewModel
    {
        CompositeDisposable _subscriptions;

        public override void OnCreate(Bundle bundle)
        {
            if (_subscriptions == null) _subscriptions = new CompositeDisposable();

            base.OnCreate(bundle);
        }

        /// <summary>
        /// Creates the container on demand, so subscriptions added before OnCreate or after
        /// OnDestroy are still kept and disposed at the next OnDestroy.
        /// </summary>
        protected void AddSubscription(IDisposable subscription)
        {
            if (_subscriptions == null) _subscriptions = new CompositeDisposable();

            _subscriptions.Add(subscription);
        }

        public override void OnDestroy()
        {
            if (_subscriptions != null)
            {
                _subscriptions.Dispose();
                _subscriptions = null;
            }

            base.OnDestroy();
        }

        T _viewModel;

        public T ViewModel
        {
            get
            {
                return _viewModel;
            }

            set
            {
                _viewModel = value;
            }
        }

        /// <summary>
        /// The untyped interface property shares the same field; the cast throws
        /// InvalidCastException for a non-null value that is not a T.
        /// </summary>
        object IViewFor.ViewModel
        {
            get
            {
                return _viewModel;
            }

            set
            {
				_viewModel = (T) value;
			}
        }
    }
}
