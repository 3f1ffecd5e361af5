/*
 * Supplies binding factories for the player page: each static method builds a fresh Binding whose
 * path is resolved against the page's BindingContext once a control uses it. Paths written with
 * nameof name top-level PlayerViewModel members and stop compiling if those members are renamed.
 * Dotted string paths reach into nested sleep-mode, view-state and audio-settings objects and are
 * checked only at runtime. The methods share no state, so they can be called in any order.
 */
using System;
using Ralmetra.Controls;
using Microsoft.Maui.Controls;

namespace Ralmetra.Player
{
	public partial class PlayerView : Microsoft.Maui.Controls.ContentPage, IPlayerOnBoardingTarget, IEmbeddedView, IDisposable
	{
		/// <summary>
		/// Builds a new instance on every call, so two callers never receive the same Binding
		/// object.
		/// </summary>
		private static BindingBase CreateBackgroundUrlBinding()
		{
			return new Binding(nameof(PlayerViewModel.BackgroundUrl));
		}

		private static BindingBase CreateCloseViewCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.CloseViewCommand));
		}

		private static BindingBase CreateShowTableOfContentCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.ShowTableOfContentCommand));
		}

		private static BindingBase CreateIsSampleBinding()
		{
			return new Binding(nameof(PlayerViewModel.IsSample));
		}

		private static BindingBase CreateChangeDisplayViewTypeCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.ChangeDisplayViewTypeCommand));
		}

		private static BindingBase CreateCanShowSwitchToReaderBinding()
		{
			return new Binding(nameof(PlayerViewModel.CanShowSwitchToReader));
		}

		private static BindingBase CreateSwitchToReaderCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.SwitchToReaderCommand));
		}

		private static BindingBase CreateShowSettingsCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.ShowSettingsCommand));
		}

		private static BindingBase CreateToggleBookmarkCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.ToggleBookmarkCommand));
		}

		/// <summary>
		/// The path is read in steps: SleepModeState is taken from the context first, then
		/// IsSleepModeActive from that object. Renaming either property still compiles, so a
		/// mismatch only shows at runtime.
		/// </summary>
		private static BindingBase CreateSleepModeActiveBinding()
		{
			return new Binding("SleepModeState.IsSleepModeActive");
		}

		private static BindingBase CreateSleepModeProgressBinding()
		{
			return new Binding("SleepModeState.Progress");
		}

		private static BindingBase CreateSleepModeTimeLeftBinding()
		{
			return new Binding("SleepModeState.TimeLeft");
		}

		private static BindingBase CreateSleepModeToggleCommandBinding()
		{
			return new Binding("SleepModeState.ToggleActiveStateCommand");
		}

		private static BindingBase CreateCoverUrlBinding()
		{
			return new Binding(nameof(PlayerViewModel.CoverUrl));
		}

		private static BindingBase CreateCanJumpBackBinding()
		{
			return new Binding(nameof(PlayerViewModel.CanJumpBack));
		}

		private static BindingBase CreateClearJumpBackListCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.ClearJumpBackListCommand));
		}

		private static BindingBase CreateIsShowingJumpBackButtonBinding()
		{
			return new Binding(nameof(PlayerViewModel.IsShowingJumpBackButton));
		}

		private static BindingBase CreateBackToPreviousPositionCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.BackToPreviousPositionCommand));
		}

		private static BindingBase CreateJumpBackwardCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.JumpBackwardCommand));
		}

		/// <summary>
		/// The skip interval comes from the AudioSettings object on the context, not from the view
		/// model itself. The forward interval further down is read the same way.
		/// </summary>
		private static BindingBase CreateSkipTimeBackBinding()
		{
			return new Binding("AudioSettings.SkipTimeBack");
		}

		private static BindingBase CreateIsPlayingBinding()
		{
			return new Binding(nameof(PlayerViewModel.IsPlaying));
		}

		private static BindingBase CreateTogglePlayerStateCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.TogglePlayerStateCommand));
		}

		private static BindingBase CreateIsToggleVisibleBinding()
		{
			return new Binding("PlayerViewState.IsToggleVisible");
		}

		/// <summary>
		/// The path is three segments deep. A change to PlayerViewState, to its DownloadState or to
		/// IsDownloading can each update the target, provided those objects raise property-change
		/// notifications.
		/// </summary>
		private static BindingBase CreateIsDownloadingBinding()
		{
			return new Binding("PlayerViewState.DownloadState.IsDownloading");
		}

		/// <summary>
		/// Download progress is read straight from the view model, while the downloading flag and
		/// the download error come from PlayerViewState.DownloadState. A control that shows all of
		/// them therefore draws on two separate paths.
		/// </summary>
		private static BindingBase CreateDownloadProgressBinding()
		{
			return new Binding(nameof(PlayerViewModel.DownloadProgress));
		}

		private static BindingBase CreateToggleDownloadButtonCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.ToggleDownloadButtonCommand));
		}

		private static BindingBase CreateDownloadErrorBinding()
		{
			return new Binding("PlayerViewState.DownloadState.Error");
		}

		private static BindingBase CreateIsLoadingBinding()
		{
			return new Binding("PlayerViewState.IsLoading");
		}

		private static BindingBase CreateJumpForwardCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.JumpForwardCommand));
		}

		private static BindingBase CreateSkipTimeForwardBinding()
		{
			return new Binding("AudioSettings.SkipTimeForward");
		}

		private static BindingBase CreateChangePlaybackSpeedCommandBinding()
		{
			return new Binding(nameof(PlayerViewModel.ChangePlaybackSpeedCommand));
		}

		private static BindingBase CreatePlaybackSpeedBinding()
		{
			return new Binding("AudioSettings.PlaybackSpeed");
		}

		private static BindingBase CreatePreviousChapterCommandBinding()
		{
			// Command bindings here carry only a path, with no converter or parameter. A control
			// therefore gets the command object exactly as the view model exposes it.
			return new Binding(nameof(PlayerViewModel.PreviousChapterCommand));
		}
	}
}
