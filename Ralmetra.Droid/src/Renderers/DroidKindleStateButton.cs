/*
 * Renders a square download-state control for a Kindle publication from an inflated layout holding
 * a circular progress ring, a tinted state icon and a rounded button, all styled from the current
 * app theme. SetPublicationModel applies the model's error colours and state at once, and
 * PublicationModelPropertyChanged refreshes either part when HasError or State changes. A click
 * runs Command with the current model as its parameter. The click subscription is held in a
 * CompositeDisposable that Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ralmetra.Constants;
using Ralmetra.Controls.Effects;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Shelf.Kindle.Publication;
using Ralmetra.Theme;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class DroidKindleStateButton : global::Android.Widget.RelativeLayout
    {
        /// <summary>
        /// Holds the click subscription created in InitStateButton.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Side length in dp of the square that OnMeasure forces.
        /// </summary>
        private const int DownloadStateButtonSize = 32;
        private Com.Github.Lzyzsd.Circleprogress.DonutProgress _progress;
        private DroidTintedFastImage _stateIcon;
        private DroidRoundedButton _stateButton;
        private Option<IKindlePublicationModel> _publicationModel;
        private bool _isDisposed;

        /// <summary>
        /// This handle constructor skips Init, so the child views stay null and no click
        /// subscription is created.
        /// </summary>
        protected DroidKindleStateButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer)
        {
        }

        public DroidKindleStateButton(Context context) : base(context)
        {
            Init();
        }

        public DroidKindleStateButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DroidKindleStateButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
            Init();
        }

        public DroidKindleStateButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(
            context, attrs, defStyleAttr,
            defStyleRes)
        {
            Init();
        }

        /// <summary>
        /// Executed on click with the current publication model as its parameter.
        /// </summary>
        public System.Windows.Input.ICommand Command { get; set; }

        private void Init()
        {
            // Inflates with this view as parent; each lookup below throws through ValueOrFailure
            // if its id is missing, so the layout must hold all three views.
            var containerView = Inflate(Context, Resource.Layout.KindleStateButton, this) as ViewGroup;
            _progress = containerView.SomeNotNull()
                .FlatMap(view => view.FindViewById<Com.Github.Lzyzsd.Circleprogress.DonutProgress>(Resource.Id.progress).SomeNotNull())
                .ValueOrFailure();
            
            _stateIcon = containerView.SomeNotNull()
                .FlatMap(view => view.FindViewById<DroidTintedFastImage>(Resource.Id.stateButtonIcon).SomeNotNull())
                .ValueOrFailure();
            
            _stateButton = containerView.SomeNotNull()
                .FlatMap(view => view.FindViewById<DroidRoundedButton>(Resource.Id.stateButton).SomeNotNull())
                .ValueOrFailure();

            // Styling runs only after all three lookups succeed, and the click handler is
            // subscribed once per instance here.
            InitProgress(_progress);
            InitStateIcon(_stateIcon);
            InitStateButton(_stateButton);
        }

        private static void InitProgress(Com.Github.Lzyzsd.Circleprogress.DonutProgress progress)
        {
            progress.UnfinishedStrokeColor = AppTheme.Current.DownloadButtonUnfinishedStrokeColor.ToAndroid();
            progress.UnfinishedStrokeWidth = progress.Context.ToPixels(2);
            progress.FinishedStrokeWidth = progress.Context.ToPixels(2);
            progress.FinishedStrokeColor = AppTheme.Current.DownloadButtonFinishedStrokeColor.ToAndroid();
            // Empty text at size zero keeps the ring free of a percentage label.
            progress.Text = string.Empty;
            progress.TextSize = 0;
        }

        private static void InitStateIcon(DroidTintedFastImage stateIcon)
        {
            stateIcon.IsTintEnabled = true;
            // Starting tint, which OnPublicationModelHasErrorChanged later switches between red
            // and the theme tint colour.
            stateIcon.TintColor = AppTheme.Current.DownloadButtonIconColor.ToFormsColor();
        }

        private void InitStateButton(DroidRoundedButton stateButton)
        {
            stateButton.BorderColor = AppTheme.Current.DownloadButtonBackgroundColor.ToFormsColor();
            stateButton.BackgroundColor = AppTheme.Current.DownloadButtonBackgroundColor.ToFormsColor();

            // FromEventPattern attaches the Click handler on subscribe and detaches it when the
            // subscription is disposed, which happens when _subscriptions is disposed.
            Observable.FromEventPattern(
                eventHandler => stateButton.Click += eventHandler,
                eventHandler => stateButton.Click -= eventHandler)
                .Subscribe(_ => HandleButtonClick()).DisposeWith(_subscriptions);
        }

        public void SetPublicationModel(Option<IKindlePublicationModel> model)
        {
            _publicationModel = model;
            // Both updates run immediately, so a newly bound model is shown without waiting for
            // property-change events; None keeps the current look.
            model.MatchSome(_ =>
            {
                OnPublicationModelHasErrorChanged();
                OnPublicationModelStateChanged();
            });
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Base measuring still runs for the children, and then the result is overridden so the
            // control is 32 dp square whatever the parent allows.
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            var size = Context.DpToPixels(DownloadStateButtonSize);
            SetMeasuredDimension(size, size);
        }

        private void HandleButtonClick()
        {
            // Pairs the command with the current model, and the command receives the model as its
            // parameter.
            Command.SomeNotNull()
                .Merge(_publicationModel)
                .MatchSome(x =>
                {
                    var (command, publicationModel) = x;
                    command.Execute(publicationModel);
                });
        }

        internal void PublicationModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names are ignored here, even though the cover view forwards every
            // event.
            switch (e.PropertyName)
            {
                case nameof(IKindlePublicationModel.HasError):
                    OnPublicationModelHasErrorChanged();
                    break;
                case nameof(IKindlePublicationModel.State):
                    OnPublicationModelStateChanged();
                    break;
            }
        }

        private void OnPublicationModelHasErrorChanged()
        {
            _publicationModel.MatchSome(model =>
            {
                // An error turns both the ring and the icon red; clearing it restores the theme
                // colours.
                if (model.HasError)
                {
                    _progress.FinishedStrokeColor = Colors.RalmetraRed.ToAndroid();
                    _stateIcon.TintColor = Colors.RalmetraRed.ToFormsColor();
                }
                else
                {
                    _progress.FinishedStrokeColor = AppTheme.Current.DownloadButtonFinishedStrokeColor.ToAndroid();
                    _stateIcon.TintColor = AppTheme.Current.DownloadButtonTintColor.ToFormsColor();
                }
            });
        }

        /// <summary>
        /// Each state sets a distinct view id, so the current state can be found by id: a publication
        /// not selected shows the send icon, a selected one the download icon, one that failed the
        /// send icon again (in the error colour).
        /// </summary>
        private void OnPublicationModelStateChanged()
        {
            _publicationModel.MatchSome(model =>
            {
                switch (model.State)
                {
                    case KindlePublicationModelState.NotSelected:
                        Id = UiId.KindleNotSelectedStateButton.ToAndroid();
                        _stateIcon.SetImageResource(Resource.Drawable.ic_action_upload);
                        break;
                    case KindlePublicationModelState.Selected:
                        Id = UiId.KindleSelectedStateButton.ToAndroid();
                        _stateIcon.SetImageResource(Resource.Drawable.ic_download);
                        break;
                    case KindlePublicationModelState.Error:
                        Id = UiId.KindleErrorStateButton.ToAndroid();
                        _stateIcon.SetImageResource(Resource.Drawable.ic_action_upload);
                        break;
                    default:
                        // Any other state throws, so a new enum value needs a case here before it
                        // reaches this view.
                        throw new NotSupportedException(string.Format("{0} is not supported", model.State));
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed && disposing)
            {
                // The flag makes repeat calls a no-op; the model is dropped along with the click
                // subscription.
                _isDisposed = true;
                _subscriptions.Dispose();
                _publicationModel = Option.None<IKindlePublicationModel>();
            }

            base.Dispose(disposing);
        }
    }
}
