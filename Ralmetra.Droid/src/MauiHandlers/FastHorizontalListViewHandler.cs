/*
 * Serves as the shared MAUI handler base for dashboard horizontal lists backed by an inflated
 * RecyclerView. The mapper sends Padding and ItemsSource changes to the handler, and
 * ConnectHandler applies both once when the view is connected. Subclasses extend
 * CreatePlatformView after calling the base version and implement UpdateItemsSource to rebind
 * their adapter. The RecyclerView property is set in CreatePlatformView and used by every later
 * step.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;

namespace Ralmetra.Droid.MauiHandlers
{
    public abstract class FastHorizontalListViewHandler<THorizontalListView> : ViewHandler<THorizontalListView, RecyclerView>
        where THorizontalListView : FastHorizontalListView
    {
        /// <summary>
        /// This is a static field of a generic class, so each closed list type gets its own mapper.
        /// It extends ViewHandler.ViewMapper, so the standard view properties are still mapped.
        /// </summary>
        private static readonly IPropertyMapper<THorizontalListView, FastHorizontalListViewHandler<THorizontalListView>> FastHorizontalListViewMapper = new PropertyMapper<THorizontalListView, FastHorizontalListViewHandler<THorizontalListView>>(ViewHandler.ViewMapper)
        {
            [nameof(FastHorizontalListView.Padding)] = UpdatePadding,
            [nameof(FastHorizontalListView.ItemsSource)] = UpdateItemsSource
        };

        protected FastHorizontalListViewHandler() : base(FastHorizontalListViewMapper)
        {
        }

        protected RecyclerView RecyclerView { get; private set; } = default!;

        protected override RecyclerView CreatePlatformView()
        {
            // The layout is inflated without a parent. The property is set here, so subclasses
            // must call this base method before they touch RecyclerView.
            RecyclerView = (RecyclerView)LayoutInflater.From(Context).Inflate(Resource.Layout.dashboard_recyclerview, null);
            RecyclerView.OverScrollMode = OverScrollMode.Never;

            return RecyclerView;
        }

        protected override void ConnectHandler(RecyclerView platformView)
        {
            base.ConnectHandler(platformView);

            // The mapper entries cover later property changes; these calls apply the values
            // already present when the handler connects.
            UpdatePadding(VirtualView);
            UpdateItemsSource();
        }

        private static void UpdatePadding(FastHorizontalListViewHandler<THorizontalListView> handler, THorizontalListView listView)
        {
            handler.UpdatePadding(listView);
        }

        protected void UpdatePadding(THorizontalListView listView)
        {
            // The MAUI padding is copied one component at a time into the Xamarin.Forms Thickness
            // that SetPaddingDp takes.
            RecyclerView.SetPaddingDp(new Xamarin.Forms.Thickness(listView.Padding.Left, listView.Padding.Top, listView.Padding.Right, listView.Padding.Bottom));
        }

        /// <summary>
        /// The mapper passes the handler and the view; these static wrappers forward to the
        /// instance methods.
        /// </summary>
        private static void UpdateItemsSource(FastHorizontalListViewHandler<THorizontalListView> handler, THorizontalListView listView)
        {
            handler.UpdateItemsSource();
        }

        protected abstract void UpdateItemsSource();
    }
}
