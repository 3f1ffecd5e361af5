/*
 * Runs the audio player screen. It resolves a view model from the IoC container, finds its
 * widgets, binds buttons to view model commands and watches view model properties on the UI
 * scheduler to refresh the labels, the seek bar, the download progress and the sleep-mode
 * controls. The cover is fetched and blurred on the task pool, with the sharp bitmap going to the
 * cover view and the blurred one to the background. Content is loaded from intent extras on a
 * fresh create and on every new intent. The seek bar's two-way position binding is dropped in
 * OnPause and rebuilt in OnResume, and the jump-back button fades out after a five-second timer
 * followed by a two-second animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using DK.Ostebaronen.Droid.ViewPagerIndicator;
using Ralmetra.AudioServices;
using Ralmetra.Controls;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Helpers;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.UI.Model;
using Ralmetra.Model;
using Ralmetra.Mobile.UI.View;
using ReactiveUI;
using Square.Picasso;
using static Android.Support.V7.Widget.Toolbar;
using Com.Github.Lzyzsd.Circleprogress;
using System.Reactive;
using Android.Animation;
using DonutProgress = global::Com.Github.Lzyzsd.Circleprogress.DonutProgress;
using ImageButton = global::Android.Widget.ImageButton;
using SeekBar = global::Android.Widget.SeekBar;
using View = global::Android.Views.View;

namespace Ralmetra.Activities.Audio
{
    /// <summary>
    /// The parent declared here and in the meta-data is what NavUtils.GetParentActivityIntent
    /// resolves in NavigateToParent when this activity is the task root.
    /// </summary>
    [Activity(Name = "ralmetra.activities.audio.PlayerActivity", ParentActivity = typeof(TabsFragmentActivity))]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "ralmetra.activities.TabsFragmentActivity")]
    public class PlayerActivity : RxBaseActivity<IPlayerViewModel>, IPlayerView
    {
        /// <summary>
        /// Holds the two-way binding between the current position and the seek bar progress.
        /// Assigning a new value disposes the previous binding, so each rebuild in
        /// OnChapterLengthChanged replaces the old one, and OnPause ends it by assigning
        /// Disposable.Empty.
        /// </summary>
        private readonly SerialDisposable _positionBindingSubscription = new SerialDisposable();
        /// <summary>
        /// LoadBookCover pushes cover bitmaps here from the task pool, and the OnCreate
        /// subscription moves them to the UI scheduler before setting CoverImage.
        /// </summary>
        private readonly ISubject<Bitmap> _coverImageStream = new Subject<Bitmap>();
        /// <summary>
        /// Holds the pending five-second timer that starts the fade. Replacing it disposes the
        /// timer, so a repeated show restarts the countdown and a hide stops it.
        /// </summary>
        private readonly SerialDisposable _fadeSubscription = new SerialDisposable();
        private IScheduleProvider _scheduleProvider;
        /// <summary>
        /// Fades JumpBackButton from alpha 1 to 0 over 2000 ms. It is created at the end of
        /// OnCreate, and ShowJumpBackButton and HideJumpBack both use it.
        /// </summary>
        private ValueAnimator _fadeAnimation;
        /// <summary>
        /// Android raises AnimationEnd after AnimationCancel as well, so the end handler reads this
        /// flag to tell a finished fade from a canceled one. It is reset on every start.
        /// </summary>
        private volatile bool _fadeAnimationWasCanceled;
        private ILogService _logService;

        public ImageButton BackButton { get; private set; }

        public ImageView Background { get; private set; }

        public ImageView CoverImage { get; private set; }

        public ImageButton PlayPrevButton { get; private set; }

        public ImageButton PlayNextButton { get; private set; }

        public ImageButton FastRewindButton { get; private set; }

        public ImageButton FastForwardButton { get; private set; }

        public ImageTextButton JumpLeftButton { get; private set; }

        public ImageTextButton JumpRightButton { get; private set; }

        public ImageButton JumpBackButton { get; private set; }

        public ImageButton TogglePlayerStateButton { get; private set; }

        public ImageButton SwitchToEpubButton { get; private set; }

        public ImageButton TocButton { get; private set; }

        public ImageButton AddBookmarkButton { get; private set; }

        public ImageButton SettingsButton { get; private set; }

        public CustomSpeedSeekBar AudioPositionSeekBar { get; private set; }

        public TextView CurrentPositionTextView { get; private set; }

        public TextView LeftToPlayTextView { get; private set; }

        public TextView ChapterTitle { get; private set; }

        public DonutProgress DonutProgress { get; private set; }

        public TextView TimeToSleepMode { get; private set; }

        public ImageButton SleepModeButton { get; private set; }

        public View SleepModeBackground { get; private set; }

        #region Overrides

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _scheduleProvider = IoCContainer.Instance.Resolve<IScheduleProvider>();
            _logService = IoCContainer.Instance.Resolve<ILogService>();
            _logService.Debug(Tag, "OnCreate");

            // The layout must be inflated before any of the FindViewById lookups below can return
            // the widgets.
            SetContentView(Resource.Layout.Player);

            BackButton = FindViewById<ImageButton>(Resource.Id.BackButton);
            PlayPrevButton = FindViewById<ImageButton>(Resource.Id.PlayPrevButton);
            PlayNextButton = FindViewById<ImageButton>(Resource.Id.PlayNextButton);
            FastForwardButton = FindViewById<ImageButton>(Resource.Id.FastForwardButton);
            FastRewindButton = FindViewById<ImageButton>(Resource.Id.FastRewindButton);
            JumpLeftButton = FindViewById<ImageTextButton>(Resource.Id.JumpLeftButton);
            JumpRightButton = FindViewById<ImageTextButton>(Resource.Id.JumpRightButton);
            JumpBackButton = FindViewById<ImageButton>(Resource.Id.JumpBackButton);
            TogglePlayerStateButton = FindViewById<ImageButton>(Resource.Id.TogglePlayerStateButton);
            SwitchToEpubButton = FindViewById<ImageButton>(Resource.Id.SwitchToEpubButton);
            AddBookmarkButton = FindViewById<ImageButton>(Resource.Id.BookmarkButton);
            SettingsButton = FindViewById<ImageButton>(Resource.Id.SettingsButton);
            TocButton = FindViewById<ImageButton>(Resource.Id.TocButton);
            AudioPositionSeekBar = FindViewById<CustomSpeedSeekBar>(Resource.Id.AudioPositionSeekBar);
            AudioPositionSeekBar.SpeedFactors = new Dictionary<int, float>
            {
                { 100, 0.5f },
                { 300, 0.25f }
            };
            CurrentPositionTextView = FindViewById<TextView>(Resource.Id.CurrentPositionTextView);
            LeftToPlayTextView = FindViewById<TextView>(Resource.Id.LeftToPlayTextView);
            ChapterTitle = FindViewById<TextView>(Resource.Id.ChapterTitle);
            Background = FindViewById<ImageView>(Resource.Id.Background);
            CoverImage = FindViewById<ImageView>(Resource.Id.CoverImage);
            DonutProgress = FindViewById<DonutProgress>(Resource.Id.DonutProgress);
            TimeToSleepMode = FindViewById<TextView>(Resource.Id.TimeToSleepMode);
            SleepModeButton = FindViewById<ImageButton>(Resource.Id.SleepModeButton);
            SleepModeBackground = FindViewById<View>(Resource.Id.SleepModeBackground);

            // OnDestroy clears View only if it still points at this instance, so a newer activity
            // that has taken over the same view model keeps its reference.
            ViewModel = IoCContainer.Instance.Resolve<IPlayerViewModel>();
            ViewModel.View = this;

            // Subscribing to ThrownExceptions keeps ReactiveUI from treating command errors as
            // unhandled; each one is only logged as a warning.
            ViewModel.ThrownExceptions
                     .Subscribe(e => _logService.Warning("PlayerViewModel", e.Message));

            // The IsPlaying observation below skips its initial value, so the starting icon has to
            // be set here by hand.
            TogglePlayerStateButton.SetImageResource(ViewModel.IsPlaying ? Resource.Drawable.ic_pause : Resource.Drawable.ic_nav_play);

            // A seek has two ends: the touch start runs SeekStartedCommand through this raw event,
            // and the touch stop runs SeekEndedCommand through the BindCommand that names
            // StopTrackingTouch.
            AddSubscription(
                Observable.FromEventPattern<SeekBar.StartTrackingTouchEventArgs>(AudioPositionSeekBar, nameof(AudioPositionSeekBar.StartTrackingTouch))
                          .Subscribe(_ => ViewModel?.SeekStartedCommand.Execute(null)));
            
            // BindCommand runs the command on the control's default click event and enables the
            // control according to the command's CanExecute.
            AddSubscription(this.BindCommand(ViewModel, vm => vm.TogglePlayerStateCommand, c => c.TogglePlayerStateButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.NextFileCommand, c => c.PlayNextButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.PreviousFileCommand, c => c.PlayPrevButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.SeekEndedCommand, c => c.AudioPositionSeekBar, nameof(AudioPositionSeekBar.StopTrackingTouch)));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.FastForwardCommand, c => c.FastForwardButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.FastRewindCommand, c => c.FastRewindButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.JumpBackwardCommand, c => c.JumpLeftButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.JumpForwardCommand, c => c.JumpRightButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.SwitchToReaderCommand, c => c.SwitchToEpubButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.BackToPreviousPositionCommand, c => c.JumpBackButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.ShowTableOfContentCommand, c => c.TocButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.CloseViewCommand, c => c.BackButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.AddBookmarkCommand, c => c.AddBookmarkButton));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.ShowSettingsCommand, c => c.SettingsButton));
            // Tapping the cover, the countdown text or the sleep-mode button all run the same
            // command to turn sleep mode off.
            AddSubscription(this.BindCommand(ViewModel, vm => vm.DisableSleepModeCommand, c => c.CoverImage));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.DisableSleepModeCommand, c => c.TimeToSleepMode));
            AddSubscription(this.BindCommand(ViewModel, vm => vm.DisableSleepModeCommand, c => c.SleepModeButton));

            // The flags select after-change notifications and skip the current value, so only
            // later URL changes arrive. HasCover is read at emission time, and null URLs are
            // dropped.
            AddSubscription(
                this.ViewModel.ObservableFor(vm => vm.CoverUrl, false, true)
                    .Where(url => ViewModel.HasCover && url != null)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(LoadBookCover));

            AddSubscription(
                this.ViewModel.ObservableFor(x => x.IsPlaying, false, true)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(v => TogglePlayerStateButton.SetImageResource(v ? Resource.Drawable.ic_pause : Resource.Drawable.ic_nav_play)));

            // Lengths of zero or less are ignored. Each positive length rebuilds the position
            // binding and sets the seek bar maximum.
            AddSubscription(
                this.ViewModel.ObservableFor(prop => prop.AudioList.CurrentAudioFile.LengthInSeconds, false, true)
                    .Where(v => v > 0)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(OnChapterLengthChanged));

            // Repeated equal positions are dropped so the time label is only rewritten when the
            // second changes.
            AddSubscription(
                this.ViewModel.ObservableFor(prop => prop.AudioList.CurrentAudioFile.CurrentPosition, false, true)
                    .DistinctUntilChanged()
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(OnAudioPositionChanged));

            AddSubscription(
                this.ViewModel.ObservableForProperty(prop => prop.AudioList.CurrentAudioFile.Title, false, true)
                    .Select(v => v.Value)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(title =>
                    {
                        ChapterTitle.Text = title;
                    }));

            // For example, 3725 seconds left shows as "- 01:02:05". The hh specifier prints only
            // the hours component, so 90000 seconds shows as "- 01:00:00".
            AddSubscription(
                this.ViewModel.ObservableForProperty(prop => prop.AudioList.CurrentAudioFile.LeftToPlay)
                    .Select(v => v.Value)
                    .DistinctUntilChanged()
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(left =>
                    {
                        LeftToPlayTextView.Text = TimeSpan.FromSeconds(left).ToString(@"\-\ hh\:mm\:ss");
                    }));

            // Every download state change recomputes the whole control state in
            // UpdatePlayerViewState.
            AddSubscription(
                ViewModel.DownloadStateChangedStream
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(_ => UpdatePlayerViewState()));

            // This path only hides the progress ring and shows the play button; it does not
            // re-enable the jump and fast buttons.
            AddSubscription(
                ViewModel.UserNotRequestedDownloadStream
                    .ObserveOn(_scheduleProvider.UiScheduler)
                        .Subscribe(_ => UpdateProgressViewState()));

            // Both jump periods are also written in OnResume, because these observations skip the
            // current value.
            AddSubscription(
                this.ViewModel.ObservableFor(p => p.JumpBackwardPeriod, false, true)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(v =>
                    {
                        JumpLeftButton.SetImageText(v.ToString());
                    }));

            AddSubscription(
                this.ViewModel.ObservableFor(p => p.JumpForwardPeriod, false, true)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(v =>
                    {
                        JumpRightButton.SetImageText(v.ToString());
                    }));

            // Any change of the current audio file hides the jump-back button at once and cancels
            // a pending or running fade.
            AddSubscription(
                (this.ViewModel.ObservableFor(prop => prop.AudioList.CurrentAudioFile, false, true)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(v =>
                    {
                        HideJumpBack();
                    }))
            );

            AddSubscription(
                _coverImageStream.ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(coverImage => CoverImage.SetImageBitmap(coverImage)));

            AddSubscription(
                this.ViewModel.ObservableFor(prop => prop.CanSwitchToReader, false, true)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(OnCanSwitchToReaderChange));

            AddSubscription(
                this.ViewModel.ObservableFor(prop => prop.SleepModeEnabled, false, true)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(OnSleepModeChanged));

            AddSubscription(
                this.ViewModel.ObservableFor(prop => prop.TimeToSleep, false, true)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(OnTimerChanged));

            // Despite the name, this is true for any recreation from a saved bundle and for a
            // launch from the recent-tasks history, not only for a rotation.
            bool screenOrientationChanged = bundle != null || (Intent.Flags & ActivityFlags.LaunchedFromHistory) != 0;
            // A missing extra gives -1. The nullable DocumentId is then compared with it, so a
            // view model with no document never matches.
            long docId = Intent.GetLongExtra("open_doc_id", -1);
            // When the view model already holds the requested document, its current cover is
            // loaded directly, because the CoverUrl observation skips the current value.
            if (ViewModel.DocumentId != null && ViewModel.DocumentId == docId)
            {
                LoadBookCover(ViewModel.CoverUrl);
            }

            // On a fresh launch the intent is always loaded. On a recreation it is loaded only if
            // the view model has no document yet; for example, after a rotation with document 42
            // already open, nothing is reloaded.
            if (!screenOrientationChanged || ViewModel.DocumentId == null)
            {
                _logService.Debug(Tag, "OnCreate - LoadContent");
                LoadContent(Intent);
            }

            _fadeAnimation = ObjectAnimator.OfFloat(JumpBackButton, "alpha", 1f, 0f);
            _fadeAnimation.SetDuration(2000);
            _fadeAnimation.AnimationStart += (sender, args) => { _fadeAnimationWasCanceled = false; };
            _fadeAnimation.AnimationEnd += (sender, args) =>
            {
                if (_fadeAnimationWasCanceled)
                {
                    return;
                }

                JumpBackButton.Enabled = false;
                // Only a fade that ran to its end disables the button and clears the jump-back
                // list. A canceled fade leaves both as they are.
                ViewModel.ClearJumpBackListCommand.Execute(null);
            };
            _fadeAnimation.AnimationCancel += (sender, args) => { _fadeAnimationWasCanceled = true; };
        }

        private void OnCanSwitchToReaderChange(bool canSwitchToReader)
        {
            // Invisible rather than Gone keeps the button's layout space, so the other controls
            // don't shift.
            SwitchToEpubButton.Visibility = canSwitchToReader ? ViewStates.Visible : ViewStates.Invisible;
        }

        private void OnSleepModeChanged(bool sleepModeEnabled)
        {
            SleepModeButton.Visibility = sleepModeEnabled ? ViewStates.Visible : ViewStates.Invisible;
            TimeToSleepMode.Visibility = sleepModeEnabled ? ViewStates.Visible : ViewStates.Invisible;
            SleepModeBackground.Visibility = sleepModeEnabled ? ViewStates.Visible : ViewStates.Invisible;
        }

        private void OnTimerChanged(TimeSpan timerValue)
        {
            // Minutes are floored from TotalMinutes, so they can go past 59. For example, 75
            // seconds shows as "01:15" and 125 minutes shows as "125:00".
            TimeToSleepMode.SetText($"{Math.Floor(timerValue.TotalMinutes):00}:{timerValue.Seconds:00}", TextView.BufferType.Normal);
        }

        /// <summary>
        /// Applies the current sleep-mode state and timer directly, since the OnCreate observations
        /// skip the current value. OnResume calls it after every return to the screen.
        /// </summary>
        private void BindSleepModeControlsToViewModel()
        {
            SleepModeButton.Visibility = ViewModel.SleepModeEnabled ? ViewStates.Visible : ViewStates.Invisible;
            TimeToSleepMode.Visibility = ViewModel.SleepModeEnabled ? ViewStates.Visible : ViewStates.Invisible;
            SleepModeBackground.Visibility = ViewModel.SleepModeEnabled ? ViewStates.Visible : ViewStates.Invisible;

            TimeToSleepMode.SetText($"{Math.Floor(ViewModel.TimeToSleep.TotalMinutes):00}:{ViewModel.TimeToSleep.Seconds:00}", TextView.BufferType.Normal);
        }

        private void UpdateProgressViewState()
        {
            DonutProgress.Visibility = ViewStates.Invisible;
            TogglePlayerStateButton.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The download progress is assigned in both branches. While content is not downloaded, the
        /// ring replaces the play button, and the jump and fast seek buttons are disabled; the
        /// previous and next buttons are left unchanged.
        /// </summary>
        private void UpdatePlayerViewState() 
        {
            SwitchToEpubButton.Visibility = ViewModel.CanSwitchToReader ? ViewStates.Visible : ViewStates.Invisible;

            var available = ViewModel.ContentDownloaded;
            if (available)
            {
                DonutProgress.Visibility = ViewStates.Invisible;
                TogglePlayerStateButton.Visibility = ViewStates.Visible;
                DonutProgress.Progress = ViewModel.DownloadProgress;
                JumpLeftButton.Enabled = true;
                JumpRightButton.Enabled = true;
                FastForwardButton.Enabled = true;
                FastRewindButton.Enabled = true;
            }
            else
            {
                DonutProgress.Progress = ViewModel.DownloadProgress;
                TogglePlayerStateButton.Visibility = ViewStates.Invisible;
                DonutProgress.Visibility = ViewStates.Visible;
                JumpLeftButton.Enabled = false;
                JumpRightButton.Enabled = false;
                FastForwardButton.Enabled = false;
                FastRewindButton.Enabled = false;
            }
        }

        /// <summary>
        /// The pipeline loads the cover on the task pool and emits it through _coverImageStream as
        /// a side effect. It then blurs that same bitmap and sets the result as the background on
        /// the UI scheduler. Any error in either step is only logged through OnError.
        /// </summary>
        private void LoadBookCover(string coverUrl)
        {
            LoadCoverImage(coverUrl)
                .Select(coverImage =>
                    {
                        _coverImageStream.OnNext(coverImage);
                        return coverImage;
                    })
                .SelectMany(BuildBlurImage, 
                    (cover, blurImage) => blurImage)
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(
                    res => Background.SetImageBitmap(res),
                    OnError);
        }

        /// <summary>
        /// Observable.Create runs this body synchronously on subscribe, and Picasso's Get blocks.
        /// That is why LoadBookCover subscribes on the task pool, since Picasso refuses synchronous
        /// Get on the main thread.
        /// </summary>
        private IObservable<Bitmap> LoadCoverImage(string coverUrl)
        {
            return Observable.Create<Bitmap>(obs =>
            {
                Bitmap coverImage = null;
                if (!string.IsNullOrEmpty(coverUrl))
                {
                    DisplayMetrics metrics = new DisplayMetrics();
                    WindowManager.DefaultDisplay.GetMetrics(metrics);
                    // The target width is 80 percent of the screen width; for example, 1080 pixels
                    // gives 864.
                    int defaultWith = (int)(metrics.WidthPixels * 0.8);
                    CoverTransform blurTransformation = new CoverTransform(defaultWith);

                    // Resize with a height of 0 keeps the aspect ratio, and OnlyScaleDown leaves
                    // images narrower than the target at their own size.
                    coverImage = Picasso.With(this)
                            .Load(coverUrl)
                            .Resize(defaultWith, 0)
                            .OnlyScaleDown()
                            .Placeholder(Resource.Drawable.no_cover)
                            .Transform(blurTransformation)
                            .Get();
                }
                else
                {
                    // An empty or null URL skips the network and decodes the bundled no_cover
                    // drawable instead.
                    coverImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.no_cover);
                }

                obs.OnNext(coverImage);
                obs.OnCompleted();
                // All the work is done before returning, so there is nothing to cancel and an
                // empty disposable is returned.
                return Disposable.Empty;
            });
        }

        private IObservable<Bitmap> BuildBlurImage(Bitmap cover)
        {
            // Emits exactly one bitmap and then completes, whichever blur path succeeds.
            return Observable.Create<Bitmap>(obs =>
            {
                try
                {
                    // Devices at API 17 (Jelly Bean MR1) or newer use BlurBuilder; older ones use
                    // BlurBuilderCompat.
                    obs.OnNext(Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1 ? BlurBuilder.Blur(this, cover) : BlurBuilderCompat.Blur(this, cover));
                }
                catch (Exception ex)
                {
                    _logService.Warning("asd", ex.Message);
                    // Any exception from either builder falls back to FastBlur on the same cover,
                    // so the background still gets an image.
                    obs.OnNext(FastBlur.DoBlur(cover, 20));
                }

                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        private void OnError(Exception exception)
        {
            _logService.Warning("PlayerActivity", exception.Message);
        }

        /// <summary>
        /// Passes the sync options to the view model first, then asks it to load the document named
        /// by the intent.
        /// </summary>
        private void LoadContent(Intent intent)
        {
            _logService.Debug(Tag, "LoadContent");

            var dontSyncOnOpen = intent.GetBooleanExtra("DontSyncOnOpen", false);
            long ldontSyncValidUntil = intent.GetLongExtra("DontSyncValidUntil", 0);
            // Zero, which is also the value when the extra is missing, means no expiry and becomes
            // DateTime.MaxValue. Any other value is taken as DateTime ticks.
            var dontSyncValidUntil = ldontSyncValidUntil == 0 ? DateTime.MaxValue : new DateTime(ldontSyncValidUntil);

            ViewModel.DontSyncAfterLoad(dontSyncOnOpen, dontSyncValidUntil);

            long docId = intent.GetLongExtra("open_doc_id", -1);
            // When extras are missing, the document id and the position both default to -1.
            long position = intent.GetLongExtra("position", -1);
            var bookAlreadyOpenedInEpubReader = intent.GetBooleanExtra("from_open_epub", false);

            ViewModel.LoadContent(docId, position, bookAlreadyOpenedInEpubReader);
        }

        private void OnChapterLengthChanged(int max)
        {
            // This stream is the signal that carries seek bar changes back into CurrentPosition.
            var audioSeekBarChanges =
                Observable.FromEventPattern<SeekBar.ProgressChangedEventArgs>(
                    h => AudioPositionSeekBar.ProgressChanged += h,
                    h => AudioPositionSeekBar.ProgressChanged -= h);

            // Skip(1) drops the first ProgressChanged after each rebinding, so that event is not
            // written back to CurrentPosition. The previous binding is disposed by the assignment.
            _positionBindingSubscription.Disposable = this.Bind(ViewModel, vm => vm.AudioList.CurrentAudioFile.CurrentPosition, v => v.AudioPositionSeekBar.Progress, audioSeekBarChanges.Skip(1));
            // The maximum is in seconds, the same unit as CurrentPosition.
            AudioPositionSeekBar.Max = max;
        }

        private void OnAudioPositionChanged(int position)
        {
            CurrentPositionTextView.Text = TimeSpan.FromSeconds(position).ToString(@"hh\:mm\:ss");
        }

        protected override void OnResume()
        {
            _logService.Debug(Tag, "OnResume");
            base.OnResume();

            // The jump period observations skip the current value, so the labels are refreshed
            // here on every resume.
            JumpLeftButton.SetImageText(ViewModel.JumpBackwardPeriod.ToString());
            JumpRightButton.SetImageText(ViewModel.JumpForwardPeriod.ToString());

            // The progress dialog is hidden only once a list exists and loading has finished.
            if (ViewModel.AudioList != null && !ViewModel.IsLoading)
            {
                _logService.Debug(Tag, "OnResume - HideProgressDialog()");
                ViewModel.HideProgressDialog();
            }

            // Rebuilds the position binding that OnPause dropped and repaints every label from the
            // current file. Without a list, none of this runs.
            if (ViewModel.AudioList != null)
            {
                OnChapterLengthChanged(ViewModel.AudioList.CurrentAudioFile.LengthInSeconds);
                ChapterTitle.Text = ViewModel.AudioList.CurrentAudioFile.Title;
                TogglePlayerStateButton.SetImageResource(ViewModel.IsPlaying ? Resource.Drawable.ic_pause : Resource.Drawable.ic_nav_play);
                OnAudioPositionChanged(ViewModel.AudioList.CurrentAudioFile.CurrentPosition);
                LeftToPlayTextView.Text = TimeSpan.FromSeconds(ViewModel.AudioList.CurrentAudioFile.LeftToPlay).ToString(@"\-\ hh\:mm\:ss");
                UpdatePlayerViewState();
            }

            // This pairs with OnEnterBackground in OnPause.
            ViewModel.OnBackFromBackground();
            BindSleepModeControlsToViewModel();
        }

        protected override void OnPause()
        {
            _logService.Debug(Tag, "OnPause");
            // The view model is told before base.OnPause runs.
            ViewModel.OnEnterBackground();
            base.OnPause();

            // Detaches the seek bar from CurrentPosition while paused; OnResume rebuilds the
            // binding.
            _positionBindingSubscription.Disposable = System.Reactive.Disposables.Disposable.Empty;
        }

        public void ShowJumpBackButton() 
        {
            // Dropping the pending timer and canceling a running fade restarts the sequence. The
            // cancel sets the flag, so that fade does not clear the list.
            _fadeSubscription.Disposable = Disposable.Empty;
            if (_fadeAnimation.IsRunning)
            {
                _fadeAnimation.Cancel();
            }

            JumpBackButton.Alpha = 1f;
            JumpBackButton.Enabled = true;

            // After 5 seconds the two-second fade starts, so the button is disabled and the list
            // cleared about 7 seconds after the last show.
            _fadeSubscription.Disposable = Observable.Timer(TimeSpan.FromSeconds(5))
                                                     .SubscribeOn(_scheduleProvider.TaskPool)
                                                     .ObserveOn(_scheduleProvider.UiScheduler)
                                                     .Subscribe(_ => _fadeAnimation.Start(), OnError);
        }

        /// <summary>
        /// Hides the button at once, without running the fade, so the jump-back list is not
        /// cleared.
        /// </summary>
        public void HideJumpBack() 
        {
            _fadeSubscription.Disposable = Disposable.Empty;
            if (_fadeAnimation.IsRunning)
            {
                _fadeAnimation.Cancel();
            }

            JumpBackButton.Alpha = 0f;
            JumpBackButton.Enabled = false;
        }

        public void NavigateToParent()
        {
            ViewModel.OnNavigateToParent();

            // As task root there is no activity below to return to, so the parent is started with
            // ClearTop and told to open the shelves tab by the fragment's type name.
            if (IsTaskRoot)
            {
                var upIntent = global::Android.Support.V4.App.NavUtils.GetParentActivityIntent(this);
                upIntent.SetFlags(ActivityFlags.ClearTop);
                upIntent.PutExtra("target_tab", typeof(ShelvesFragment).Name);
                global::Android.Support.V4.App.NavUtils.NavigateUpTo(this, upIntent);
            }
            else
            {
                // Otherwise whichever view is currently attached to the view model is closed,
                // which may not be this instance.
                ViewModel.View?.CloseView();
            }
        }

        protected override void OnDestroy()
        {
            _logService.Debug(Tag, "OnDestroy");
            base.OnDestroy();
            // The reference is cleared only if no other view has replaced this one.
            if (ViewModel.View == this)
                ViewModel.View = null;
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            // Logs straight to the Android log instead of the injected log service.
            global::Android.Util.Log.Warn(nameof(PlayerActivity), "OnLowMemory");
        }

        public override void OnBackPressed()
        {
            // Back behaves like Up navigation, and the base handler is not called.
            NavigateToParent();
        }

        protected override void OnNewIntent(Intent intent)
        {
            _logService.Debug(Tag, "OnNewIntent");
            _logService.LogEvent(Tag, "OnNewIntent");
            base.OnNewIntent(intent);


            // A new intent always loads its content, with no check for recreation or for the
            // current document.
            LoadContent(intent);
        }

        #endregion
    }
}
