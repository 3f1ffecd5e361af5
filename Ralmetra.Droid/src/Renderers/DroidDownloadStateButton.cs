/*
 * A 32 dp download button that shows the download state of one model: an icon for the state and a
 * ring for the progress. The model shown is the downloadable model if one is set, otherwise the
 * publication model. Setting either model refreshes the error color, the ring visibility, the
 * state icon and the progress at once. After that, the owner passes property changes in through
 * the internal handlers, which update only the part that changed. A tap runs Command with the
 * shown model.
 */
using System.ComponentModel;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Github.Lzyzsd.Circleprogress;
using Ralmetra.Constants;
using Ralmetra.Controls.Effects;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Shelf.Publication;
using Ralmetra.Theme;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class DroidDownloadStateButton : RelativeLayout
    {
        /// <summary>
        /// Side of the square button, in dp. OnMeasure forces this size.
        /// </summary>
        private const int DownloadStateButtonSize = 32;
        
        private DonutProgress _donutProgress;
        private DroidTintedFastImage _downloadStateIcon;
        private DroidRoundedButton _publicationDownloadStateButton;
        private bool _isDisposed;
        /// <summary>
        /// Both models start as None. Until one is set, the state handlers do nothing.
        /// </summary>
        private Option<IPublicationModel> _publicationModel;
        private Option<IDownloadableModel> _downloadableModel;

        public DroidDownloadStateButton(Context context) : base(context)
        {
            Init();
        }

        public DroidDownloadStateButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DroidDownloadStateButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public DroidDownloadStateButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected DroidDownloadStateButton(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Receives the shown model as its parameter; it is not called when no model is set.
        /// </summary>
        public ICommand Command { get; set; }

        public Option<IPublicationModel> PublicationModel
        {
            get => _publicationModel;
            // Assigning None stores it but does not reset the view, which keeps showing the last
            // state.
            set
            {
                _publicationModel = value;
                value.MatchSome(_ =>
                {
                    // Each refresh reads ShownModel, so a downloadable model that is already set
                    // still wins over the new publication.
                    OnPublicationModelHasErrorChanged();
                    OnPublicationModelShowDownloadProgressChanged();
                    OnPublicationModelStateChanged();
                    OnPublicationDownloadProgressChanged();
                });
            }
        }

        /// <summary>
        /// A downloadable model that is no publication (an audiobook's chapter): shown the same way,
        /// its own progress on the ring; a click passes it to Command. Assigning None clears it.
        /// </summary>
        public Option<IDownloadableModel> DownloadableModel
        {
            get => _downloadableModel;
            set
            {
                _downloadableModel = value;
                value.MatchSome(_ =>
                {
                    OnPublicationModelHasErrorChanged();
                    OnPublicationModelShowDownloadProgressChanged();
                    OnPublicationModelStateChanged();
                    OnPublicationDownloadProgressChanged();
                });
            }
        }

        /// <summary>The model shown: the downloadable model when one is set, else the publication.</summary>
        private Option<IDownloadableModel> ShownModel => _downloadableModel.Else(PublicationModel.Map(model => (IDownloadableModel)model));

        protected override void Dispose(bool disposing)
        {
            // Runs the cleanup once. A second call, or a call from the finalizer, goes straight to
            // the base.
            if (!_isDisposed & disposing)
            {
                _isDisposed = true;

                // The handler is detached so the button no longer calls back into this view.
                _publicationDownloadStateButton.Click -= PublicationDownloadStateButtonClick;
                // Setting None triggers no refresh, because MatchSome skips None.
                PublicationModel = Option.None<IPublicationModel>();
            }

            base.Dispose(disposing);
        }

        private void Init()
        {
            var view = Inflate(Context, Resource.Layout.control_download_state_button, this);

            _publicationDownloadStateButton = view.FindViewById<DroidRoundedButton>(Resource.Id.ImageCover_PublicationDownloadState);
            _publicationDownloadStateButton.BorderColor = AppTheme.Current.DownloadButtonBackgroundColor.ToFormsColor();
            _publicationDownloadStateButton.BackgroundColor = AppTheme.Current.DownloadButtonBackgroundColor.ToFormsColor();
            // Attached once here; Dispose removes it.
            _publicationDownloadStateButton.Click += PublicationDownloadStateButtonClick;

            _donutProgress = view.FindViewById<DonutProgress>(Resource.Id.donut_progress);
            _donutProgress.UnfinishedStrokeColor = AppTheme.Current.DownloadButtonUnfinishedStrokeColor.ToAndroid();
            // Both ring strokes are 2 wide, converted from dp by the ToPixels extension.
            _donutProgress.UnfinishedStrokeWidth = Context.ToPixels(2);
            _donutProgress.FinishedStrokeWidth = Context.ToPixels(2);
            _donutProgress.FinishedStrokeColor = AppTheme.Current.DownloadButtonFinishedStrokeColor.ToAndroid();
            // The ring shows no percentage text: its text is empty and its text size is zero.
            _donutProgress.Text = string.Empty;
            _donutProgress.TextSize = 0;
            _downloadStateIcon = view.FindViewById<DroidTintedFastImage>(Resource.Id.ImageCover_DownloadStateIcon);
            _downloadStateIcon.IsTintEnabled = true;
            _downloadStateIcon.TintColor = AppTheme.Current.DownloadButtonIconColor.ToFormsColor();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The base measure still runs, so the children are measured. The result is then
            // replaced with the fixed square size.
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            var sizeInPixels = Context.DpToPixels(DownloadStateButtonSize);
            SetMeasuredDimension(sizeInPixels, sizeInPixels);
        }

        private void PublicationDownloadStateButtonClick(object sender, System.EventArgs e)
        {
            // A null Command, or no model, makes the tap do nothing.
            ShownModel.MatchSome(model => Command?.Execute(model));
        }

        internal void PublicationModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three property names are handled here. DownloadProgress arrives through
            // PublicationPropertyChanged or AudioChapterPropertyChanged.
            if (e.PropertyName == nameof(IDownloadableModel.HasError))
            {
                OnPublicationModelHasErrorChanged();
                return;
            }

            if (e.PropertyName == nameof(IDownloadableModel.ShowDownloadProgress))
            {
                OnPublicationModelShowDownloadProgressChanged();
                return;
            }

            if (e.PropertyName == nameof(IDownloadableModel.State))
            {
                OnPublicationModelStateChanged();
            }
        }

        private void OnPublicationModelHasErrorChanged()
        {
            ShownModel.MatchSome(model =>
            {
                // An error turns both the ring and the icon red. Clearing the error restores the
                // theme colors.
                if (model.HasError)
                {
                    _donutProgress.FinishedStrokeColor = Colors.RalmetraRed.ToAndroid();
                    _downloadStateIcon.TintColor = Colors.RalmetraRed.ToFormsColor();
                }
                else
                {
                    _donutProgress.FinishedStrokeColor = AppTheme.Current.DownloadButtonFinishedStrokeColor.ToAndroid();
                    _downloadStateIcon.TintColor = AppTheme.Current.DownloadButtonTintColor.ToFormsColor();
                }
            });
        }

        private void OnPublicationModelShowDownloadProgressChanged()
        {
            // When there is no model, ValueOrDefault gives false, so the ring is hidden (Gone).
            _donutProgress.Visibility = ShownModel
                .Map(x => x.ShowDownloadProgress).ValueOrDefault()
                    ? ViewStates.Visible
                    : ViewStates.Gone;
        }

        private void OnPublicationModelStateChanged()
        {
            ShownModel.MatchSome(model =>
            {
                // Every state also sets the view Id to a matching UI id. Downloaded and a download in
                // progress show no icon. A state value outside these cases throws.
                switch (model.State)
                {
                    case DownloadableModelState.Downloaded:
                    case DownloadableModelState.Done:
                    {
                        Id = UiId.DownloadedStateButton.ToAndroid();
                        _downloadStateIcon.SetImageDrawable(null);
                        break;
                    }
                    case DownloadableModelState.Progress:
                    {
                        Id = UiId.InDownloadQueueStateButton.ToAndroid();
                        _downloadStateIcon.SetImageDrawable(null);
                        break;
                    }
                    case DownloadableModelState.NotFinishedDownload:
                    {
                        Id = UiId.NotFinishedDownloadStateButton.ToAndroid();
                        _downloadStateIcon.SetImageResource(Resource.Drawable.ic_indicator_pause);
                        break;
                    }
                    case DownloadableModelState.InDownloadQueue:
                    case DownloadableModelState.AddedToDownloadQueue:
                    {
                        Id = UiId.InDownloadQueueStateButton.ToAndroid();
                        _downloadStateIcon.SetImageResource(Resource.Drawable.ic_indicator_queued);
                        break;
                    }
                    case DownloadableModelState.NotDownloaded:
                    case DownloadableModelState.NotPresent:
                    {
                        Id = UiId.NotDownloadedStateButton.ToAndroid();
                        _downloadStateIcon.SetImageResource(Resource.Drawable.ic_indicator_download);
                        break;
                    }
                    case DownloadableModelState.Error:
                    {
                        Id = UiId.ErrorStateButton.ToAndroid();
                        _downloadStateIcon.SetImageResource(Resource.Drawable.ic_indicator_download);
                        break;
                    }
                    default:
                        throw new System.NotSupportedException(System.FormattableString.Invariant($"{model.State} is not supported"));
                }
            });
        }

        /// <summary>
        /// Forwards to the same handler, with this view as the sender.
        /// </summary>
        internal void DownloadableModelPropertyChanged(PropertyChangedEventArgs e) => PublicationModelPropertyChanged(this, e);

        /// <summary>A change of the chapter behind a downloadable model: its download progress moves the ring.</summary>
        internal void AudioChapterPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Mobile.Db.Audio.Models.IAudioChapter.DownloadProgress))
            {
                OnPublicationDownloadProgressChanged();
            }
        }

        internal void PublicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DownloadProgress is handled. The progress value is read from ShownModel, so the
            // downloadable model's progress is used when one is set.
            if (e.PropertyName == nameof(IPublicationModel.DownloadProgress))
            {
                this.LogDebug(nameof(PublicationPropertyChanged) + " " + e.PropertyName);
                OnPublicationDownloadProgressChanged();
            }
        }

        private void OnPublicationDownloadProgressChanged()
        {
            try
            {
                // ValueOrFailure throws when there is no model; the general catch below logs that
                // case, so no exception leaves this method.
                _donutProgress.Progress = ShownModel
                    .Map(x => x.DownloadProgress)
                    .ValueOrFailure();
            }
            catch (System.ObjectDisposedException e)
            {
                this.LogReport(e, nameof(OnPublicationDownloadProgressChanged) + " disposed");
            }
            catch (System.Exception e)
            {
                this.LogReport(e, nameof(OnPublicationDownloadProgressChanged) + " general");
            }
        }
    }
}
