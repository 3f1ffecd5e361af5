/*
 * Feeds an Android list with audio table-of-contents entries, taken live from the view model's
 * TocItems, and draws each in a list_row_toc row. The adapter listens to the list's Changed stream
 * and redraws the list on each change; Dispose ends that subscription. Each row keeps a ViewHolder
 * that wires the row's action button to the entry's StartActionCommand. It redraws the title
 * colour, status text and button icon and progress whenever the entry's queue, progress,
 * downloaded or played state changes, switched onto the UI scheduler. Rebinding a recycled row
 * drops the previous entry's subscriptions first.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.UI;
using ReactiveUI;
using View = global::Android.Views.View;
using Color = global::Android.Graphics.Color;

namespace Ralmetra.Helpers.Adapters
{
	public class AudioTocItemAdapter : global::Android.Widget.BaseAdapter<IAudioTocItemModel>, IAudioTocItemAdapter
	{
		private readonly IScheduleProvider _scheduleProvider;
		/// <summary>
		/// Subscription to _list.Changed; it is swapped for an empty disposable on Dispose.
		/// </summary>
		private IDisposable _inner;
		private IReadOnlyReactiveList<IAudioTocItemModel> _list;

		public AudioTocItemAdapter(IAudioTableOfContentViewModel viewModel, IScheduleProvider scheduleProvider)
		{
			_scheduleProvider = scheduleProvider;
			this._list = viewModel.TocItems;

			// Any change to the source list, of any kind, triggers a redraw of the visible rows.
			_inner = _list.Changed.Subscribe(_ => { this.NotifyDataSetChanged(); });
		}

		public override long GetItemId(int position)
		{
			// The entry's FileIndex serves as the row id rather than its position.
			return this._list[position].FileIndex;
		}

		public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
		{
			global::Android.Views.View view = convertView;
			ViewHolder holder = null;
			if (view == null)
			{
				view = global::Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_row_toc, parent,
					false);

				holder = new ViewHolder(view, _scheduleProvider);
				// The holder is stored under the layout id as tag key; the else branch reads it
				// back from a recycled view by that same key.
				view.SetTag(Resource.Layout.list_row_toc, holder);
			}
			else
			{
				holder = (ViewHolder) convertView.GetTag(Resource.Layout.list_row_toc);
			}

			var vm = this._list[position];
			// Binding runs for new and recycled rows alike, so every visible field has to be set
			// by BindToModel and UpdateLayout.
			holder.BindToModel(vm);

			return view;
		}

		protected class ViewHolder : Java.Lang.Object, IViewFor<IAudioTocItemModel>
		{
			private readonly IScheduleProvider _scheduleProvider;
			private CompositeDisposable _subscriptions;
			public CustomTextView Title { get; set; }
			public CustomTextView Status { get; set; }
			public ImageProgressButton ActionButton { get; set; }

			public ViewHolder(View view, IScheduleProvider scheduleProvider)
			{
				_scheduleProvider = scheduleProvider;

				this.Title = (CustomTextView) view.FindViewById(Resource.Id.tocRowVeiw_title);
				this.Status = (CustomTextView) view.FindViewById(Resource.Id.tocRowVeiw_status);
				this.ActionButton = (ImageProgressButton) view.FindViewById(Resource.Id.tocRowVeiw_actionButton);
				// A focusable button inside a list row keeps the row from taking item clicks, so
				// focus is turned off while the button still handles its own clicks.
				this.ActionButton.Focusable = false;
				this.ActionButton.FocusableInTouchMode = false;
				this.ActionButton.Clickable = true;
			}

			public void BindToModel(IAudioTocItemModel model)
			{
				this.ViewModel = model;
				// The previous entry's bindings have to go before new ones are added; otherwise a
				// recycled row would still redraw for the entry it showed before.
				_subscriptions?.Dispose();
				_subscriptions = new CompositeDisposable();

				_subscriptions.Add(this.BindCommand(
					this.ViewModel,
					m => m.StartActionCommand,
					vh => vh.ActionButton));

				// The title is set once per bind; only the fields in UpdateLayout follow later
				// changes.
				Title.Text = this.ViewModel.Title;
				// Draws the current state at once, since the property observables below fire only
				// on later changes.
				this.UpdateLayout();

				// Each of the four state changes maps to Unit and re-runs UpdateLayout; ObserveOn
				// makes that redraw run on the UI scheduler.
				_subscriptions.Add(
					Observable.Merge(
						this.ViewModel.ObservableForProperty(vm => vm.IsInDownloadQueue).Select(_ => Unit.Default),
						this.ViewModel.ObservableForProperty(vm => vm.DownloadProgress).Select(_ => Unit.Default),
						this.ViewModel.ObservableForProperty(vm => vm.IsDownloaded).Select(_ => Unit.Default),
						this.ViewModel.ObservableForProperty(vm => vm.IsPlayed).Select(_ => Unit.Default))
						        .ObserveOn(_scheduleProvider.UiScheduler)
						        .Subscribe(_ => { this.UpdateLayout(); }));
			}

			private void UpdateLayout()
			{
				var context = global::Android.App.Application.Context;

				// Played entries get a dark_slate_blue title, all others black.
				var color = this.ViewModel.IsPlayed
					? new Color(ContextCompat.GetColor(context, Resource.Color.dark_slate_blue))
					: Color.Black;

				Title.SetTextColor(color);

				// Action button image and progress
				if (this.ViewModel.IsDownloaded)
				{
					// Downloaded: the play icon, progress cleared, and the duration as status text
					// at 12sp.
					ActionButton.SetImageResource(Resource.Drawable.icon_play_small);
					ActionButton.SetProgress(0);
					Status.Text = this.ViewModel.Duration;
					Status.SetTextSize(global::Android.Util.ComplexUnitType.Sp, 12f);
				}
				else
				{
					// Not downloaded: a queued entry shows the cancel icon with rose_pink
					// progress, an unqueued one the download icon with aqua.
					Status.Text = this.ViewModel.ProgressInfo;
					ActionButton.SetImageResource(this.ViewModel.IsInDownloadQueue
						? Resource.Drawable.icon_download_cancel_small
						: Resource.Drawable.icon_download_small);
					ActionButton.SetProgressAndColor(
						this.ViewModel.DownloadProgress,
						this.ViewModel.IsInDownloadQueue
							? Resource.Color.rose_pink
							: Resource.Color.aqua);
					// Smaller status text once a download is pending or has begun: queued with
					// progress 40 gives 10sp, unqueued with progress 0 gives 12sp.
					Status.SetTextSize(global::Android.Util.ComplexUnitType.Sp,
						this.ViewModel.IsInDownloadQueue || this.ViewModel.DownloadProgress > 0 ? 10 : 12);
				}
			}

			// Because Xamarin.Android can't generate code for Fragments/Activities, we explicitly implement this interface
			object IViewFor.ViewModel
			{
				get { return this.ViewModel; }
				set { this.ViewModel = (IAudioTocItemModel) value; }
			}

			public IAudioTocItemModel ViewModel { get; set; }
		}

		public override int Count { get { return _list.Count; } }

		public override IAudioTocItemModel this[int position] { get { return _list[position]; } }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Exchange swaps in Disposable.Empty atomically, so a repeated Dispose disposes the
			// empty placeholder and not the list subscription a second time.
			Interlocked.Exchange(ref _inner, Disposable.Empty).Dispose();
			this._list = null;
		}

	}
}
