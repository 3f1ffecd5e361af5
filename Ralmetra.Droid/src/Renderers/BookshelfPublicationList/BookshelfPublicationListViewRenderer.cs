/*
 * Renders the bookshelf's publication list on Android. The adapter either shows one row per
 * publication, of type 0, or, when ShowOnlyEmptyTemplate is set, a single placeholder row of type
 * 1. Each list holder turns on read progress and wires the options button. It also attaches a
 * long-press effect to the whole item view. The renderer builds a new adapter when the items
 * source updates or the flag changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid;
using Ralmetra.Droid.Renderers.BookshelfPublicationList;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Publication;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Rect = Android.Graphics.Rect;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers.BookshelfPublicationList
{
    public class BookshelfPublicationListAdapter : PublicationListAdapter<BookshelfPublicationListViewHolder, IPublicationListViewModel>
    {
        public BookshelfPublicationListAdapter(FastListView element, ObservableCollection<IPublicationModel> items) : base(element, items) { }
        protected BookshelfPublicationListAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The flag is read on each call; when it is set, one placeholder row is counted whatever
        /// the number of items.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if (!ShowEmptyTemplate())
                {
                    return Items.Count;
                }
                return 1;
            }
        }

        /// <summary>
        /// The type ignores the position, because the placeholder case has only one row.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (!ShowEmptyTemplate())
            {
                return 0;
            }

            return 1;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case 0:
                {
                    var view = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.BookshelfPublicationListItem, parent, false);
                    return new BookshelfPublicationListViewHolder(view, ElementHandle);
                }
                case 1:
                    var emptyView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.BookshelfPublicationEmptyView, parent, false);
                    // Unlike the grid, the list element is already a FastListView and is passed
                    // directly.
                    return new Bookshelf.PublicationEmptyViewHolder(emptyView, ElementHandle);
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewType));
            }
        }

        private bool ShowEmptyTemplate()
        {
            return ElementHandle is BookshelfPublicationListView { ShowOnlyEmptyTemplate: true };
        }
    }

    public class BookshelfPublicationListViewHolder : PublicationListViewHolderBase<IPublicationListViewModel>
    {
        public BookshelfPublicationListViewHolder(View itemView, FastListView element) : base(itemView, element)
        {
            // Setup is skipped when the item view is not a ViewGroup, leaving the cover view and
            // options button unconfigured.
            if (!(itemView is ViewGroup itemView1)) return;

            PublicationCoverView.ShowReadProgress = true;
            // The tap command is read from the view model once, at construction.
            PublicationCoverView.StateButtonCommand = ViewModel?.PublicationTappedCommand;

            // The view model and its command are checked for null at click time, and the command
            // receives the currently bound Model.
            OptionsButton.Click += (s, e) =>
            {
                ViewModel?.ShowPublicationOptionsCommand?.Execute(Model);
            };

            // The effect is attached to the whole row, not only the cover image as in the grid.
            // The first action shows options with haptic feedback; the second runs the tap command
            // only if it is not null.
            var longPressEffect = new DroidLongPressedEffect(itemView1, WithViewModel(vm =>
            {
                vm.ShowPublicationOptionsCommand.ExecuteWithHapticFeedback(Model);
            }).Some(), WithViewModel(vm =>
            {
                vm.PublicationTappedCommand.SomeNotNull().MatchSome(c => c.Execute(Model));
            }));
            longPressEffect.Attach();
        }

        protected BookshelfPublicationListViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class BookshelfPublicationListViewRenderer : PublicationListViewRenderer<BookshelfPublicationListAdapter>
    {
        public BookshelfPublicationListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(BookshelfPublicationListView.ShowOnlyEmptyTemplate):
                    UpdateItemsSource();
                    break;
            }
        }
        
        /// <summary>
        /// Only an ObservableCollection&lt;IPublicationModel&gt; gets an adapter; any other source,
        /// including null, clears it.
        /// </summary>
        protected override void UpdateItemsSource()
        {
            if (Element.ItemsSource is ObservableCollection<IPublicationModel> items)
            {
                SetAdapter(new BookshelfPublicationListAdapter(Element, items).Some());
            }
            else
            {
                SetAdapter(Option.None<BookshelfPublicationListAdapter>());
            }
        }
    }
}
