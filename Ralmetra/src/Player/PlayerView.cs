using System;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Microsoft.Maui.Controls;
using Label = Microsoft.Maui.Controls.Label;
using Optional;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Player
{
	/// <summary>
	/// The player page, built in code from the bindings of PlayerView.xaml.cs: the top bar (close,
	/// table of contents, car view, reader, settings, bookmark), the cover, the sleep timer, the
	/// jump-back bar, the transport row (previous chapter, jump back, play/pause or the download
	/// state, jump forward, next chapter) and the playback speed; the table of contents in its place
	/// while it is shown.
	/// </summary>
	public partial class PlayerView
	{
		private readonly IPlayerViewModel _viewModel;
		private readonly Label _leftToPlayLabel;

		/// <summary>How long the player shows before its onboarding hint may appear.</summary>
		private static readonly TimeSpan OnBoardingDelay = TimeSpan.FromSeconds(2);

		public PlayerView(IPlayerViewModel viewModel)
		{
			NavigationPage.SetHasNavigationBar(this, false);
			BindingContext = _viewModel = viewModel;

			_leftToPlayLabel = new Label();
			_leftToPlayLabel.SetBinding(Label.TextProperty, new Binding(nameof(PlayerViewModel.LeftToPlay), converter: new PlaybackPositionConverter()));
			var positionLabel = new Label();
			positionLabel.SetBinding(Label.TextProperty, new Binding(nameof(PlayerViewModel.CurrentPosition), converter: new PlaybackPositionConverter()));
			var titleLabel = new Label();
			titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(PlayerViewModel.AudiobookTitle)));
			var chapterLabel = new Label();
			chapterLabel.SetBinding(Label.TextProperty, new Binding(nameof(PlayerViewModel.VoiceOverChapterTitle)));

			var background = new Image { Aspect = Microsoft.Maui.Aspect.AspectFill, Opacity = 0.3 };
			background.SetBinding(Image.SourceProperty, CreateBackgroundUrlBinding());
			var cover = new Image { Aspect = Microsoft.Maui.Aspect.AspectFit };
			cover.SetBinding(Image.SourceProperty, CreateCoverUrlBinding());

			var switchToReader = CommandButton("Reader", CreateSwitchToReaderCommandBinding());
			switchToReader.SetBinding(IsVisibleProperty, CreateCanShowSwitchToReaderBinding());
			var topBar = Row(
				CommandButton("Close", CreateCloseViewCommandBinding()),
				Hidden(CommandButton("Contents", CreateShowTableOfContentCommandBinding()), CreateIsSampleBinding()),
				CommandButton("Car", CreateChangeDisplayViewTypeCommandBinding()),
				switchToReader,
				CommandButton("Settings", CreateShowSettingsCommandBinding()),
				Hidden(CommandButton("Bookmark", CreateToggleBookmarkCommandBinding()), CreateIsSampleBinding()));

			var sleepMode = CommandButton("Sleep", CreateSleepModeToggleCommandBinding());
			var sleepProgress = new ProgressBar();
			sleepProgress.SetBinding(ProgressBar.ProgressProperty, CreateSleepModeProgressBinding());
			sleepProgress.SetBinding(IsVisibleProperty, CreateSleepModeActiveBinding());
			var sleepTimeLeft = new Label();
			sleepTimeLeft.SetBinding(Label.TextProperty, CreateSleepModeTimeLeftBinding());
			sleepTimeLeft.SetBinding(IsVisibleProperty, CreateSleepModeActiveBinding());

			var jumpBack = CommandButton("Back to previous position", CreateBackToPreviousPositionCommandBinding());
			jumpBack.SetBinding(IsEnabledProperty, CreateCanJumpBackBinding());
			var jumpBackBar = Row(jumpBack, CommandButton("Clear", CreateClearJumpBackListCommandBinding()));
			jumpBackBar.SetBinding(IsVisibleProperty, CreateIsShowingJumpBackButtonBinding());

			var jumpBackward = CommandButton(string.Empty, CreateJumpBackwardCommandBinding());
			jumpBackward.SetBinding(Button.TextProperty, CreateSkipTimeBackBinding());
			var jumpForward = CommandButton(string.Empty, CreateJumpForwardCommandBinding());
			jumpForward.SetBinding(Button.TextProperty, CreateSkipTimeForwardBinding());
			var toggle = CommandButton(string.Empty, CreateTogglePlayerStateCommandBinding());
			toggle.SetBinding(IsVisibleProperty, CreateIsToggleVisibleBinding());
			var isPlaying = (Binding)CreateIsPlayingBinding();
			isPlaying.Converter = new BoolToStringConverter { PositiveValue = StringResources.VoiceOverPlayerPause, NegativeValue = StringResources.VoiceOverPlayerPlay };
			toggle.SetBinding(Button.TextProperty, isPlaying);
			var download = CommandButton(StringResources.Download, CreateToggleDownloadButtonCommandBinding());
			download.SetBinding(IsVisibleProperty, CreateIsDownloadingBinding());
			var downloadProgress = new Label();
			var progress = (Binding)CreateDownloadProgressBinding();
			progress.StringFormat = "{0} %";
			downloadProgress.SetBinding(Label.TextProperty, progress);
			downloadProgress.SetBinding(IsVisibleProperty, CreateIsDownloadingBinding());
			var downloadError = new Label { Text = StringResources.BookDownloadErrorTitle };
			var hasError = (Binding)CreateDownloadErrorBinding();
			hasError.Converter = new OptionToBoolConverter<AudioDownloadError>();
			downloadError.SetBinding(IsVisibleProperty, hasError);
			var loading = new ActivityIndicator();
			loading.SetBinding(ActivityIndicator.IsRunningProperty, CreateIsLoadingBinding());
			var transport = Row(
				CommandButton("Previous chapter", CreatePreviousChapterCommandBinding()),
				jumpBackward, toggle, download, downloadProgress, loading, jumpForward,
				CommandButton("Next chapter", new Binding(nameof(PlayerViewModel.NextChapterCommand))));

			var speed = CommandButton(string.Empty, CreateChangePlaybackSpeedCommandBinding());
			speed.SetBinding(Button.TextProperty, CreatePlaybackSpeedBinding());

			var content = new VerticalStackLayout
			{
				topBar, titleLabel, cover, chapterLabel, Row(positionLabel, _leftToPlayLabel),
				Row(sleepMode, sleepProgress, sleepTimeLeft), jumpBackBar, transport, downloadError, speed
			};
			content.SetBinding(IsVisibleProperty, new Binding(nameof(PlayerViewModel.IsCarViewShown), converter: new InvertedBooleanValueConverter()));
			var carView = new CarMode.CarModeView();
			carView.SetBinding(IsVisibleProperty, new Binding(nameof(PlayerViewModel.IsCarViewShown)));
			var player = new Grid { content, carView };
			player.SetBinding(IsVisibleProperty, new Binding(nameof(PlayerViewModel.ShowToc), converter: new InvertedBooleanValueConverter()));
			var toc = new Toc.PlayerTocView();
			toc.SetBinding(BindingContextProperty, new Binding(nameof(PlayerViewModel.PlayerTocViewModel), converter: new OptionToAnyValueConverter<Toc.IPlayerTocViewModel>()));
			var tocShown = new ContentView { Content = toc };
			tocShown.SetBinding(IsVisibleProperty, new Binding(nameof(PlayerViewModel.ShowToc)));
			Content = new Grid { background, player, tocShown };
		}

		public Option<IViewWrapper> LeftToPlayView =>
			_leftToPlayLabel.IsVisible ? Option.Some<IViewWrapper>(new ViewWrapper(_leftToPlayLabel)) : Option.None<IViewWrapper>();

		public ContentPage Page => this;

		/// <summary>The onboarding hint of this page, from its first appearance on.</summary>
		public Option<IPlayerOnBoardingService> PlayerOnBoardingService { get; private set; }

		public void InvokeAppearing() => OnAppearing();

		public void InvokeDisappearing() => OnDisappearing();

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (!PlayerOnBoardingService.HasValue)
			{
				PlayerOnBoardingService = Option.Some<IPlayerOnBoardingService>(new PlayerOnBoardingService(Mobile.IoC.IoCContainer.Instance, this, OnBoardingDelay));
			}
			Ralmetra.Events.Player.PlayerViewEvents.PlayerViewOnAppearing.Publish();
		}

		protected override bool OnBackButtonPressed()
		{
			_viewModel.CloseViewCommand.Execute(null);
			return true;
		}

		public void Dispose()
		{
			BindingContext = null;
			PlayerOnBoardingService.MatchSome(service => service.Dispose());
		}

		private static Button CommandButton(string text, BindingBase command)
		{
			var button = new Button { Text = text };
			button.SetBinding(Button.CommandProperty, command);
			return button;
		}

		private static View Hidden(View view, BindingBase when)
		{
			view.SetBinding(IsVisibleProperty, new Binding(((Binding)when).Path, converter: new InvertedBooleanValueConverter()));
			return view;
		}

		private static HorizontalStackLayout Row(params View[] views)
		{
			var row = new HorizontalStackLayout();
			foreach (var view in views)
			{
				row.Add(view);
			}
			return row;
		}
	}
}
