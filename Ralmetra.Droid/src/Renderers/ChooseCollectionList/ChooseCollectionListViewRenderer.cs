/*
 * Renders the collection chooser list on Android. Each row holder tints its top separator with the
 * theme's separator color when that view exists, hides the options button, and attaches an effect
 * whose only action runs CollectionTappedCommand with the row's collection. The renderer builds a
 * ChooseCollectionListAdapter when the items source is an ObservableCollection<ICollectionModel>
 * and clears the adapter otherwise.
 */
using System;
using Android.App;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid;
using Ralmetra.Droid.Renderers.ChooseCollectionList;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Options;
using Ralmetra.Options.Publication;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers.ChooseCollectionList
{
    internal class ChooseCollectionListViewHolder : CollectionViewHolderBase<ICollectionChooseViewModel,
        FastListView>
    {
        public ChooseCollectionListViewHolder(global::Android.Views.View itemView, FastListView element) : base(itemView, element)
        {
            if (!(itemView is global::Android.Views.ViewGroup itemView1)) return;

            // The separator is optional in the layout; SomeNotNull skips the tint when it is
            // missing.
            var separator = itemView1.FindViewById(Resource.Id.LineTopView);
            separator.SomeNotNull().MatchSome(separator =>
            {
                separator.SetBackgroundColor(AppTheme.Current.SeparatorLineColor.ToAndroid());
            });

            OptionsButton.Visibility = global::Android.Views.ViewStates.Gone;

            // The first action is None, so only the second action runs the command, and only when
            // the command is not null.
            var longPressEffect = new DroidLongPressedEffect(itemView1, Option.None<Action>(), WithViewModel(vm =>
            {
                vm.CollectionTappedCommand.SomeNotNull().MatchSome(c => c.Execute(Model));
            }));
            longPressEffect.Attach();
        }
    }
    
    public class ChooseCollectionListViewRenderer: CollectionListViewRenderer<ChooseCollectionListAdapter>
    {
        public ChooseCollectionListViewRenderer(Context context) : base(context)
        {
        }

        protected override void UpdateItemsSource()
        {
            if (Element.ItemsSource is System.Collections.ObjectModel.ObservableCollection<ICollectionModel> items)
            {
                SetAdapter(new ChooseCollectionListAdapter(Element, items).Some());
            }
            else
            {
                SetAdapter(Option.None<ChooseCollectionListAdapter>());
            }
        }
    }
}
