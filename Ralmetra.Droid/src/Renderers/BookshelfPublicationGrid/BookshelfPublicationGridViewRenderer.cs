/*
 * Renders the bookshelf's publication grid on Android. The adapter shows one row per publication,
 * all of type 0, unless ShowOnlyEmptyTemplate is set; in that case it shows a single placeholder
 * row of type 1. Grid cells are sized from the element's RowHeight and, unless AutoLayout is on,
 * its MinItemWidth, both given in dp. Each cell holder sets up its cover view and attaches a
 * long-press effect that runs view-model commands. The renderer builds a fresh adapter when the
 * items source updates or when ShowOnlyEmptyTemplate or EmptyViewCommand changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common;
using
    Ralmetra.Mobile.UI;using Ralmetra.Mobile.UI.Extensions;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Publication;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers.BookshelfPublicationGrid
{
    public class BookshelfPublicationGridAdapter : PublicationGridAdapter<BookshelfPublicationGridViewHolder, IPublicationListViewModel>
    {
        public BookshelfPublicationGridAdapter(FastGridView element, ObservableCollection<IPublicationModel> items) : base(element, items) { }
        protected BookshelfPublicationGridAdapter(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The flag is read on each call, so the count is either the number of items or exactly 1.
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
        /// The type depends only on the flag, not on the position, which matches ItemCount giving a
        /// single row in the empty case.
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
                    var view = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.BookshelfPublicationGridItem, parent, false);
                    var lp = view.LayoutParameters;
                    // With AutoLayout on, the width from the layout file is kept. Otherwise the
                    // width is fixed to MinItemWidth; for example, 120 dp becomes DpToPixels(120)
                    // pixels.
                    if (!ElementHandle.AutoLayout)
                    {
                        lp.Width = view.Context.DpToPixels(ElementHandle.MinItemWidth);
                    }

                    // Height is always set from RowHeight, in either layout mode.
                    lp.Height = view.Context.DpToPixels(ElementHandle.RowHeight);
                    view.LayoutParameters = lp;
                    return new BookshelfPublicationGridViewHolder(view, ElementHandle);
                case 1:
                    var emptyView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.BookshelfPublicationEmptyView, parent, false);
                    // The placeholder holder is given the grid element cast to FastListView.
                    return new Bookshelf.PublicationEmptyViewHolder(emptyView, (FastListView) ElementHandle);
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewType));
            }
        }

        private bool ShowEmptyTemplate()
        {
            return ElementHandle is BookshelfPublicationGridView {ShowOnlyEmptyTemplate: true};
        }
    }

    public class BookshelfPublicationGridViewHolder : PublicationGridViewHolderBase<IPublicationListViewModel>
    {
        /// <summary>
        /// Top margin, in dp units of Thickness, applied above the cover image.
        /// </summary>
        private const int CoverTopMargin = 15;
        public BookshelfPublicationGridViewHolder(View itemView, FastGridView element) : base(itemView, element)
        {
            if (!(itemView is ViewGroup)) return;

            PublicationCoverView.ShowReadProgress = true;
            // Both commands are read from the view model once, at construction; they are null when
            // no view model is bound.
            PublicationCoverView.StateButtonCommand = ViewModel?.PublicationTappedCommand;

            PublicationCoverView.ShowOptions = true;
            PublicationCoverView.ShowOptionsCommand = ViewModel?.ShowPublicationOptionsCommand;
            PublicationCoverView.CoverVerticalOptions = LayoutOptions.End;
            PublicationCoverView.CoverMargin = new Thickness(0, CoverTopMargin, 0, 0);
            // The cover width comes from the shared LayoutInfo instance, so every grid cell uses
            // the same value.
            PublicationCoverView.CoverWidth = ((ILayoutInfo)LayoutInfo.Instance).GridCoverWidth;
            
            // The first action, wrapped in Some, shows publication options with haptic feedback.
            // The second runs PublicationTappedCommand only when it is not null. Both lambdas read
            // Model when they run, so they act on the publication bound at that moment.
            var longPressEffect = new DroidLongPressedEffect(PublicationCoverView.CoverImage, WithViewModel(vm =>
            {
                vm.ShowPublicationOptionsCommand.ExecuteWithHapticFeedback(Model);
            }).Some(), WithViewModel(vm =>
            {
                vm.PublicationTappedCommand.SomeNotNull().MatchSome(c => c.Execute(Model));
            }));
            longPressEffect.Attach();
        }

        protected BookshelfPublicationGridViewHolder(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class BookshelfPublicationGridViewRenderer : PublicationGridViewRenderer<BookshelfPublicationGridAdapter>
    {
        public BookshelfPublicationGridViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(BookshelfPublicationGridView.ShowOnlyEmptyTemplate):
                // A change to EmptyViewCommand also rebuilds the adapter, so a new placeholder row
                // picks up the current element values.
                case nameof(BookshelfPublicationGridView.EmptyViewCommand):
                    UpdateItemsSource();
                    break;
            }
        }
        
        protected override void UpdateItemsSource()
        {
            if (Element.ItemsSource is ObservableCollection<IPublicationModel> items)
            {
                var adapter = new BookshelfPublicationGridAdapter(Element, items);

                SetAdapter(adapter.Some());
            }
            else
            {
                SetAdapter(Option.None<BookshelfPublicationGridAdapter>());
            }
            
            // The base update runs only after the new adapter is set, so it works with the adapter
            // just chosen.
            base.UpdateItemsSource();
        }
    }
}
