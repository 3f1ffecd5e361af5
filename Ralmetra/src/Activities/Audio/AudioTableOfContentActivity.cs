/*
 * Shows an audiobook's chapter list and its bookmarks, plus a third tab with details of an updated
 * audio version when the intent says one is available. The chapter and bookmark tabs share one
 * ListView, and the update tab uses a separate details container. OnCreate resolves the view model
 * and passes it the ids and update flag from the intent. It then builds the tab switch and wires
 * commands and subscriptions through AddSubscription. Changes to CurrentTab run OnTabChanged,
 * which picks the visible views and the list's adapter. Choosing a downloaded chapter or a
 * bookmark runs a play command and finishes the activity.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V4.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities.Audio;
using Ralmetra.Controls;
using Ralmetra.Extensions;
using Ralmetra.Helpers;
using Ralmetra.Helpers.Adapters;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Shared;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.UI.ViewModel;
using Ralmetra.Reader.Db.UserItems;
using ReactiveUI;
using Button = global::Android.Widget.Button;
using ImageButton = global::Android.Widget.ImageButton;
using ListView = global::Android.Widget.ListView;
using ProgressBar = global::Android.Widget.ProgressBar;
using Switch = global::Ralmetra.Controls.Switch;

namespace Ralmetra.Activities.Audio
{
	[Activity(Name = "ralmetra.activities.audio.AudioTableOfContentActivity", ParentActivity = typeof(PlayerActivity))]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "ralmetra.activities.audio.PlayerActivity")]
	public class AudioTableOfContentActivity : RxBaseActivity<IAudioTableOfContentViewModel>
	{
		public string Tag => GetType().ToString();

		/// <summary>
		/// Keys for the intent extras read in OnCreate; senders must use these constants so the
		/// names match.
		/// </summary>
		public const string DocumentVersionId = "DocumentVersionId";
		public const string AudioVersionId = "AudioVersionId";
		public const string IsUpdateAvailable = "IsUpadteAvailable";
		/// <summary>
		/// Bundle key holding the active tab as its int value across recreation.
		/// </summary>
		const string ActiveTabKey = "active_tab";

		/// <summary>
		/// Each view property calls FindViewById on every access instead of caching, so it only
		/// works after SetContentView.
		/// </summary>
		ImageButton _tocBackButton => FindViewById<ImageButton>(Resource.Id.back_button);
		ImageButton _downloadAllButton => FindViewById<ImageButton>(Resource.Id.chapters_download_all_btn);
		ImageButton _stopDownloadButton => FindViewById<ImageButton>(Resource.Id.chapters_stop_all_btn);
		ViewGroup _tocTopBar => FindViewById<ViewGroup>(Resource.Id.toc_top_bar);
		ListView _tocList => FindViewById<ListView>(Resource.Id.toc_list);

		Switch _switchButtons => FindViewById<Switch>(Resource.Id.toc_berom_switch);

		/// <summary>
		/// Resolved from the container the first time the chapter tab is shown.
		/// </summary>
		IAudioTocItemAdapter _audioTocItemAdapter;

		CustomTextView _noItemsText => FindViewById<CustomTextView>(Resource.Id.no_items_text);

		/// <summary>
		/// Created the first time the bookmark tab is shown, so other code must check it for null.
		/// </summary>
		BookmarkAdapter _bookmarkAdapter;

		LinearLayout AudioUpdateContainer => FindViewById<LinearLayout>(Resource.Id.details_info_container);
		LinearLayout AudioLayoutContainer => FindViewById<LinearLayout>(Resource.Id.audio_tab_data_container);
		ViewGroup AudioLectorLayout => FindViewById<ViewGroup>(Resource.Id.audio_info_book_lector_layout);
		TextView LectorCaption => FindViewById<TextView>(Resource.Id.audio_info_book_lector_caption);
		TextView AudioFragmentLector => FindViewById<TextView>(Resource.Id.audio_info_book_lector);
		ViewGroup AudioTimeLayout => FindViewById<ViewGroup>(Resource.Id.audio_info_book_time_layout);
		TextView AudioTimeCaption => FindViewById<TextView>(Resource.Id.audio_info_book_time_caption);
		TextView AudioTime => FindViewById<TextView>(Resource.Id.audio_info_book_time);
		LinearLayout AudioFragmentToggleLayout => FindViewById<LinearLayout>(Resource.Id.audio_fragment_layout);
		Button AudioFragmentToggleButton => FindViewById<Button>(Resource.Id.audio_fragment_button);

		Button UpdateButton => FindViewById<Button>(Resource.Id.btn_update_bookmark);

		ViewGroup ProgressLayout => FindViewById<ViewGroup>(Resource.Id.progress_layout);
		ProgressBar ProgressBar => FindViewById<ProgressBar>(Resource.Id.progress);

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.AudioTableOfContentActivity);
			ViewModel = IoCContainer.Instance
				.Resolve<IAudioTableOfContentViewModel>();
			ViewModel.View = this;

			// Missing extras arrive as -1 for the ids and false for the update flag and are passed
			// to Init unchanged.
			long documentVersionId = (long) Intent.GetLongExtra(DocumentVersionId, -1);
			long audioVersionId = (long) Intent.GetLongExtra(AudioVersionId, -1);
			bool isUpdateAvailable = (bool) Intent.GetBooleanExtra(IsUpdateAvailable, false);
			ViewModel.Init(documentVersionId, audioVersionId, isUpdateAvailable);

			// The empty handler swallows errors the view model reports, so they do not reach
			// ReactiveUI's default exception handler.
			ViewModel
				.ThrownExceptions
				.Subscribe(e =>
				{
				});

			_tocTopBar
				.SetTopBarBackground();

			_tocList.ItemClick += TocList_ItemClick;

			// Button order must match the tabs: OnResume relabels positions 0, 1 and 2, and
			// Initialize gets the tab's enum value as the selected position.
			_switchButtons.AddButton(StringResources.SwitchButtonTableOfContents, (o, args) => ViewModel.CurrentTab = AudioTocTab.Toc, true);
			_switchButtons.AddButton(StringResources.SwitchButtonBookmarks, (o, args) => ViewModel.CurrentTab = AudioTocTab.Bookmarks, true);
			// The third button exists only when an update is available, so OnResume guards index 2
			// with the same check.
			if (ViewModel.IsUpdateAvailable)
				_switchButtons.AddButton(StringResources.SwichButtonUpdateAudio, (o, args) => ViewModel.CurrentTab = AudioTocTab.UpdateToLector, true);


			AddSubscription(this.BindCommand(ViewModel,
				vm => vm.CloseCommand,
				c => c._tocBackButton));

			AddSubscription(this.BindCommand(ViewModel,
				vm => vm.DownloadAllChaptersCommand,
				c => c._downloadAllButton));
			AddSubscription(this.BindCommand(ViewModel,
				vm => vm.StopDownloadCommand,
				c => c._stopDownloadButton));

			AddSubscription(ViewModel.ObservableFor(x => x.CurrentTab)
				.Subscribe(_ => OnTabChanged()));

			// The bookmark adapter exists only after the bookmark tab was shown, hence the null
			// check; until then, changes are picked up when the adapter is built.
			AddSubscription(ViewModel.BookmarkItems.Changed
				.Subscribe(_ => _bookmarkAdapter?.SetItems(ViewModel.BookmarkItems.Select(x => x.Bookmark as IBookmark))));

			// Disables download-all while that command runs, so it cannot be started again
			// meanwhile.
			AddSubscription(ViewModel.ObservableFor(x => x.IsDownloadAllCommandInProgress).Subscribe(isRunning =>
			{
				_downloadAllButton.Enabled = !isRunning;
			}));
			AddSubscription(ViewModel.ObservableFor(p => p.IsLoadingUpdateDetails)
				.Subscribe(OnLoadingDetailsChanged));

			AddSubscription(this.BindCommand(ViewModel, vm => vm.AudioUpdateTabViewModel.UpdateAudioCommand, c => c.UpdateButton));
			AddSubscription(this.BindCommand(ViewModel, vm => vm.AudioUpdateTabViewModel.ToggleFragmentPlaybackCommand, c => c.AudioFragmentToggleButton));

			// Keeps the playing chapter in view, but only while the chapter tab is active.
			AddSubscription(ViewModel.CurrentAudioIndex.Subscribe(ScrollListToCurrentItem));
			AddSubscription(ViewModel.ObservableFor(x => x.AudioUpdateTabViewModel.IsPlaying)
				.Subscribe(OnPlaybackStateChanged));

			// On recreation the saved tab is restored, or tab value 0 if none was saved.
			// OnTabChanged is also called directly so the views are set even if the assignment
			// raises no change.
			if (bundle != null)
			{
				ViewModel.CurrentTab = (AudioTocTab) bundle.GetInt(ActiveTabKey, 0);
				OnTabChanged();
			}
			else
			{
				ViewModel.CurrentTab = AudioTocTab.Toc;
			}

			// CurrentTab has a value after either branch above, so .Value is safe to read here.
			_switchButtons.Initialize((int) ViewModel.CurrentTab.Value, true);
		}

		void ScrollListToCurrentItem(int index)
        {
			if(ViewModel.CurrentTab == AudioTocTab.Toc)
				_tocList.SetSelection(index);
        }
		
		/// <summary>
		/// Swaps the fragment button's right-hand icon between pause and play. SetBounds is
		/// required because SetCompoundDrawables draws using the drawable's own bounds.
		/// </summary>
		public void OnPlaybackStateChanged(bool isPlaying)
        {
			global::Android.Graphics.Drawables.Drawable img = ResourcesCompat.GetDrawable(Resources, isPlaying ? Resource.Drawable.book_detail_audiobook_pause : Resource.Drawable.book_detal_audiobook_play, null);
			img.SetBounds(0, 0, img.IntrinsicWidth, img.IntrinsicHeight);
			AudioFragmentToggleButton.SetCompoundDrawables(null, null, img, null);
		}

		/// <summary>
		/// While details load, the spinner replaces the details container; when loading ends, the
		/// container is filled and shown.
		/// </summary>
		void OnLoadingDetailsChanged(bool isLoading)
		{
			if (isLoading)
			{
				ProgressLayout.Visibility = ViewStates.Visible;
				AudioLayoutContainer.Visibility = ViewStates.Gone;
			}	
			else
			{
				ProgressLayout.Visibility = ViewStates.Gone;
				UpdateAudioDetailsView();
			}
		}

		/// <summary>
		/// Each row is hidden when its value is empty; for example, an empty LectorName hides the
		/// lector row. With no update view model it returns early and leaves the container's
		/// visibility as it was.
		/// </summary>
		void UpdateAudioDetailsView()
		{
			if (ViewModel.AudioUpdateTabViewModel == null)
				return;

			if (string.IsNullOrEmpty(ViewModel.AudioUpdateTabViewModel.LectorName))
				AudioLectorLayout.Visibility = ViewStates.Gone;
			else
			{
				AudioLectorLayout.Visibility = ViewStates.Visible;
				LectorCaption.Text = StringResources.BookDetailsLector + " ";
				AudioFragmentLector.Text = ViewModel.AudioUpdateTabViewModel.LectorName;
			}

			if (string.IsNullOrEmpty(ViewModel.AudioUpdateTabViewModel.Length))
				AudioTimeLayout.Visibility = ViewStates.Gone;
			else
			{
				AudioTimeLayout.Visibility = ViewStates.Visible;
				AudioTimeCaption.Text = StringResources.BookDetailsAudiobookTime + " ";
				AudioTime.Text = ViewModel.AudioUpdateTabViewModel.Length;
			}

			if (!ViewModel.AudioUpdateTabViewModel.HasAudioFragment)
				AudioFragmentToggleLayout.Visibility = ViewStates.Gone;
			else
			{
				AudioFragmentToggleLayout.Visibility = ViewStates.Visible;
				AudioFragmentToggleButton.Text = StringResources.BookDetailsListenAudiobookFragment;
			}

			UpdateButton.Text = StringResources.UpdateAudioButton;
	
			ProgressLayout.Visibility = ViewStates.Gone;
			AudioLayoutContainer.Visibility = ViewStates.Visible;
		}


		/// <summary>
		/// Tab labels and the empty-list text are reapplied from StringResources on every resume,
		/// not only at creation.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();

			_switchButtons.Buttons[0].Button.ImageButton.Text = StringResources.SwitchButtonTableOfContents;
			_switchButtons.Buttons[1].Button.ImageButton.Text = StringResources.SwitchButtonBookmarks;
			if (ViewModel.IsUpdateAvailable)
				_switchButtons.Buttons[2].Button.ImageButton.Text = StringResources.SwichButtonUpdateAudio;

			_noItemsText.Text = StringResources.no_bookmarks;
		}

		/// <summary>
		/// Tab values not listed here leave the views unchanged.
		/// </summary>
		void OnTabChanged()
		{
			switch (ViewModel.CurrentTab)
			{
				case AudioTocTab.Toc:
					ShowAudioTocList();
					break;
				case AudioTocTab.Bookmarks:
					ShowBookmarkList();
					break;
				case AudioTocTab.UpdateToLector:
					ShowUpdateAudioTab();
					break;
			}
		}

		/// <summary>
		/// Only swaps containers; whether details or the spinner show inside is driven by the
		/// loading state.
		/// </summary>
		void ShowUpdateAudioTab()
		{
			_tocList.Visibility = ViewStates.Gone;
			_noItemsText.Visibility = ViewStates.Gone;
			AudioUpdateContainer.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Builds the adapter once. Its events toggle the empty text on count changes, wrap items
		/// for the delete command, and play from the chosen bookmark before finishing.
		/// </summary>
		private void ShowBookmarkList()
		{
			AudioUpdateContainer.Visibility = ViewStates.Gone;
			_tocList.Visibility = ViewStates.Visible;

			if (_bookmarkAdapter == null)
			{
				_bookmarkAdapter = new BookmarkAdapter(this, false);
				_bookmarkAdapter.ItemsCountChanged += count => _noItemsText.Visibility = count > 0 ? ViewStates.Gone : ViewStates.Visible;
				_bookmarkAdapter.DeleteBookmark += item => ViewModel.DeleteBookmarkCommand.Execute(new BookmarkWrapper(item));

				_bookmarkAdapter.GotoBookmark += item =>
				{
					ViewModel.PlayFromBookmarkCommand.Execute(new BookmarkWrapper(item));
					Finish();
				};

				_bookmarkAdapter.SetItems(ViewModel.BookmarkItems.Select(x => x.Bookmark as IBookmark));
			}

			// The empty text is set from the current count on every switch to this tab, not only
			// when the adapter reports a change.
			_noItemsText.Visibility = _bookmarkAdapter.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
			_tocList.Adapter = _bookmarkAdapter;
		}

		/// <summary>
		/// The chapter tab never shows the empty-list text.
		/// </summary>
		void ShowAudioTocList()
		{
			AudioUpdateContainer.Visibility = ViewStates.Gone;
			_tocList.Visibility = ViewStates.Visible;
			if (_audioTocItemAdapter == null)
				_audioTocItemAdapter = IoCContainer.Instance.Resolve<IAudioTocItemAdapter>();

			_tocList.Adapter = _audioTocItemAdapter;

			_noItemsText.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Clears the view model's back-reference so it no longer holds the destroyed activity.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			ViewModel.View = null;
		}

		/// <summary>
		/// Reference comparison tells which tab is active; bookmark clicks are handled through the
		/// bookmark adapter's own events instead.
		/// </summary>
		void TocList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (_tocList.Adapter == _audioTocItemAdapter)
			{
                // Rejects negative ids and positions past the adapter count. The position then
                // indexes ViewModel.TocItems directly, which assumes that list lines up with the
                // adapter.
                if (e.Id < 0 || e.Position > _audioTocItemAdapter.Count)
					return;

				IAudioTocItemModel item = ViewModel.TocItems[e.Position];

				// Chapters that are not downloaded are ignored and the activity stays open.
				if (!item.IsDownloaded)
					return;

				ViewModel.PlayFromChapterCommand.Execute(item);
				Finish();
			}
		}
		
		/// <summary>
		/// Pages down by putting the last visible row at the top; for example, with rows 10 to 15
		/// visible, row 15 moves to the top.
		/// </summary>
		public void ScrollDown()
		{
			_tocList?.SetSelectionFromTop(_tocList.LastVisiblePosition, 0);
	
		}

		/// <summary>
		/// Moves up one row; with rows 10 to 15 visible, row 9 moves to the top.
		/// </summary>
		public void ScrollUp()
		{
			_tocList?.SetSelectionFromTop(_tocList.FirstVisiblePosition - 1, 0);
		}
		
		/// <summary>
		/// Saves the tab only when one is set; otherwise restoration falls back to value 0.
		/// </summary>
		protected override void OnSaveInstanceState(Bundle outState)
		{
			if (ViewModel.CurrentTab.HasValue)
				outState.PutInt(ActiveTabKey, (int)ViewModel.CurrentTab.Value);

			base.OnSaveInstanceState(outState);
		}
	}
}
