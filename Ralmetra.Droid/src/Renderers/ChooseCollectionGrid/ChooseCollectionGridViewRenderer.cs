/*
 * Renders the collection chooser grid on Android. The adapter shows one row per collection, of
 * type 1, or, when ShowOnlyEmptyTemplate is set, a single placeholder of type 0, which is the
 * reverse of the publication adapters' numbering. Each cell hides its options button and only
 * reacts to a tap, which runs CollectionTappedCommand with the cell's collection. The renderer
 * builds the adapter from an ObservableCollection<ICollectionModel> and then runs the base update.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid;
using Ralmetra.Droid.Renderers.ChooseCollection;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Options.Publication;
using Ralmetra.Shelf.Collection;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers.ChooseCollectionGrid
{
    public class ChooseCollectionGridAdapter : CollectionAdapterBase<ICollectionChooseViewModel, FastGridView>
    {
        public ChooseCollectionGridAdapter(FastGridView element, System.Collections.ObjectModel.ObservableCollection<ICollectionModel> items) : base(element, items)
        {
        }
        
        protected ChooseCollectionGridAdapter(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case 0:
                    var emptyView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ChooseColectionNoCollection, parent,
                        false);
                    // The placeholder holder receives the grid element cast to FastListView.
                    return new ChooseCollection.ChooseCollectionEmptyViewHolder(emptyView, (FastListView)Element);
                case 1:
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ChooseCollectionsGridViewItem, parent,
                        false);
                    
                    return new ChooseCollectionGridViewHolder(view, Element);
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewType));
            }
        }

        /// <summary>
        /// The flag is read on each call, giving either the number of collections or exactly one
        /// row.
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
        /// The type depends only on the flag, so every row is an item (type 1) unless the
        /// placeholder is shown (type 0).
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (!ShowEmptyTemplate())
            {
                return 1;
            }
            return 0;
        }

        private bool ShowEmptyTemplate()
        {
            return Element is ChooseCollectionGridView { ShowOnlyEmptyTemplate: true };
        }
    }

    internal class ChooseCollectionGridViewHolder : CollectionViewHolderBase<ICollectionChooseViewModel, FastGridView>
    {
        public ChooseCollectionGridViewHolder(global::Android.Views.View itemView, FastGridView element) : base(itemView, element)
        {
            if (!(itemView is global::Android.Views.ViewGroup itemView1)) return;
            
            OptionsButton.Visibility = global::Android.Views.ViewStates.Gone;
            // No action is passed as the first argument, so only the second one applies; it runs
            // CollectionTappedCommand with the Model bound when it fires, and only if the command
            // is not null.
            var longPressEffect = new DroidLongPressedEffect(itemView1, Option.None<Action>(), WithViewModel(vm =>
            {
                vm.CollectionTappedCommand.SomeNotNull().MatchSome(c => c.Execute(Model));
            }));
            longPressEffect.Attach();
        }
    }
    
    public class ChooseCollectionGridViewRenderer: FastGridViewRenderer<ChooseCollectionGridAdapter>
    {
        public ChooseCollectionGridViewRenderer(Context context) : base(context)
        {
        }
        
        protected override void UpdateItemsSource()
        {
            if (Element.ItemsSource is System.Collections.ObjectModel.ObservableCollection<ICollectionModel> items)
            {
                SetAdapter(new ChooseCollectionGridAdapter(Element, items).Some());
            }
            else
            {
                SetAdapter(Option.None<ChooseCollectionGridAdapter>());
            }
            
            // The base update runs after the adapter is set.
            base.UpdateItemsSource();
        }
    }
}
