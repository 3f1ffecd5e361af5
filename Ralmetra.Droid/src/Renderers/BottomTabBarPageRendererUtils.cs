using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using BottomNavigationViewEx = Com.Ittianyu.Bottomnavigationviewex.BottomNavigationViewEx;
using FileImageSource = Xamarin.Forms.FileImageSource;
using Page = Microsoft.Maui.Controls.Page;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// The native side of BottomTabBarPageRenderer: a root layout holding the page container and the
    /// bottom bar, one menu item per child page (its index is the item id), and the page shown for the
    /// selected item.
    /// </summary>
    internal static class BottomTabBarPageRendererUtils
    {
        /// <summary>
        /// The root layout with the page container; unless the bar is translucent the container
        /// ends above the bar, otherwise the pages run under it.
        /// </summary>
        internal static RelativeLayout CreateRoot(BottomTabBarPageRenderer renderer, int barId, int pageContainerId,
            bool isTranslucent, out FrameLayout pageContainer)
        {
            var root = new RelativeLayout(renderer.Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };

            pageContainer = new FrameLayout(renderer.Context) { Id = pageContainerId };
            var containerParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            if (!isTranslucent)
            {
                containerParams.AddRule(LayoutRules.Above, barId);
            }
            pageContainer.LayoutParameters = containerParams;
            root.AddView(pageContainer);

            return root;
        }

        /// <summary>
        /// Replaces the bar (if any) by a new one styled from the renderer's static settings, listening
        /// through the renderer, at the bottom of the root layout.
        /// </summary>
        internal static BottomNavigationViewEx SetupBottomBar(BottomTabBarPageRenderer renderer, RelativeLayout rootLayout,
            BottomNavigationViewEx bottomNav, int barId)
        {
            if (bottomNav != null)
            {
                rootLayout.RemoveView(bottomNav);
                bottomNav.SetOnNavigationItemSelectedListener(null);
                bottomNav.SetOnNavigationItemReselectedListener(null);
                bottomNav.Dispose();
            }

            bottomNav = new BottomNavigationViewEx(renderer.Context) { Id = barId };

            if (BottomTabBarPageRenderer.BackgroundColor.HasValue)
            {
                bottomNav.SetBackgroundColor(BottomTabBarPageRenderer.BackgroundColor.Value);
            }
            if (BottomTabBarPageRenderer.ItemBackgroundResource.HasValue)
            {
                bottomNav.ItemBackground = AndroidX.Core.Content.ContextCompat.GetDrawable(renderer.Context,
                    BottomTabBarPageRenderer.ItemBackgroundResource.Value);
            }
            if (BottomTabBarPageRenderer.ItemIconTintList != null)
            {
                bottomNav.ItemIconTintList = BottomTabBarPageRenderer.ItemIconTintList;
            }
            if (BottomTabBarPageRenderer.ItemTextColor != null)
            {
                bottomNav.ItemTextColor = BottomTabBarPageRenderer.ItemTextColor;
            }
            if (BottomTabBarPageRenderer.IconSize.HasValue)
            {
                bottomNav.SetIconSize(BottomTabBarPageRenderer.IconSize.Value);
            }
            if (BottomTabBarPageRenderer.FontSize.HasValue)
            {
                bottomNav.SetTextSize(BottomTabBarPageRenderer.FontSize.Value);
            }
            if (BottomTabBarPageRenderer.Typeface != null)
            {
                bottomNav.SetTypeface(BottomTabBarPageRenderer.Typeface);
            }

            var padding = BottomTabBarPageRenderer.ItemPadding;
            bottomNav.SetPadding(
                (int)renderer.Context.ToPixels(padding.Left + BottomTabBarPageRenderer.ItemSpacing),
                (int)renderer.Context.ToPixels(padding.Top),
                (int)renderer.Context.ToPixels(padding.Right + BottomTabBarPageRenderer.ItemSpacing),
                (int)renderer.Context.ToPixels(padding.Bottom));

            bottomNav.SetOnNavigationItemSelectedListener(renderer);
            bottomNav.SetOnNavigationItemReselectedListener(renderer);

            var barParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                BottomTabBarPageRenderer.BottomBarHeight.HasValue
                    ? (int)BottomTabBarPageRenderer.BottomBarHeight.Value
                    : ViewGroup.LayoutParams.WrapContent);
            barParams.AddRule(LayoutRules.AlignParentBottom);
            bottomNav.LayoutParameters = barParams;
            rootLayout.AddView(bottomNav);

            return bottomNav;
        }

        /// <summary>One menu item per child page, in page order, titled and iconed from the page.</summary>
        internal static void SetupTabItems(BottomTabBarPageRenderer renderer, BottomNavigationViewEx bottomNav)
        {
            var element = renderer.Element;
            if (bottomNav == null || element == null)
            {
                return;
            }

            var menu = bottomNav.Menu;
            menu.Clear();

            var iconSetter = BottomTabBarPageRenderer.MenuItemIconSetter ?? BottomTabBarPageRenderer.DefaultMenuItemIconSetter;
            var currentIndex = element.Children.IndexOf(element.CurrentPage);

            for (var i = 0; i < element.Children.Count; i++)
            {
                var page = element.Children[i];
                var item = menu.Add(0, i, i, page.Title);

                if (page.IconImageSource is Microsoft.Maui.Controls.FileImageSource icon)
                {
                    iconSetter(item, new FileImageSource { File = icon.File }, i == currentIndex);
                }
            }

            if (currentIndex >= 0)
            {
                menu.GetItem(currentIndex).SetChecked(true);
            }
        }

        /// <summary>The page list changed: a new bar with an item per page.</summary>
        internal static void HandlePagesChanged(BottomTabBarPageRenderer renderer)
        {
            renderer.SetupBottomBar();
            renderer.SetupTabItems();
        }

        /// <summary>The item's page (the item id is its index) becomes the current page.</summary>
        internal static void SwitchPage(BottomTabBarPageRenderer renderer, IMenuItem item)
        {
            var element = renderer.Element;
            if (element == null || item.ItemId < 0 || item.ItemId >= element.Children.Count)
            {
                return;
            }

            renderer.CurrentMenuItemId = item.ItemId;
            element.CurrentPage = element.Children[item.ItemId];
        }

        /// <summary>Shows the page's view (made once, kept with the page) in the container and checks its item.</summary>
        internal static void ChangePage(BottomTabBarPageRenderer renderer, Context context, FrameLayout pageContainer, Page page)
        {
            var element = renderer.Element;
            if (page == null || element == null || pageContainer == null)
            {
                return;
            }

            var pageRenderer = Platform.GetRenderer(page);
            if (pageRenderer == null)
            {
                pageRenderer = Platform.CreateRendererWithContext(page, context);
                Platform.SetRenderer(page, pageRenderer);
            }

            pageContainer.RemoveAllViews();
            pageRenderer.View.RemoveFromParent();
            pageContainer.AddView(pageRenderer.View);

            var index = element.Children.IndexOf(page);
            renderer.LastSelectedIndex = renderer.CurrentMenuItemId;
            renderer.CurrentMenuItemId = index;

            var bottomNav = FindBar(pageContainer);
            if (bottomNav != null && index >= 0 && index < bottomNav.Menu.Size())
            {
                bottomNav.Menu.GetItem(index).SetChecked(true);
            }
        }

        /// <summary>The root layout fills the renderer; the container ends above the bar unless the bar is translucent.</summary>
        internal static void Layout(BottomTabBarPageRenderer renderer, int width, int height)
        {
            if (renderer.ChildCount == 0 || !(renderer.GetChildAt(0) is RelativeLayout root))
            {
                return;
            }

            root.Measure(MeasureSpecFactory.MakeMeasureSpec(width, MeasureSpecMode.Exactly),
                MeasureSpecFactory.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
            root.Layout(0, 0, width, height);

            var pageContainer = root.GetChildAt(0);
            var bottomNav = FindBar(pageContainer);
            var barHeight = bottomNav?.MeasuredHeight ?? 0;
            if (bottomNav != null)
            {
                bottomNav.Layout(0, height - barHeight, width, height);
            }

            var containerHeight = BottomTabBarPageRenderer.IsTranslucent ? height : height - barHeight;
            pageContainer.Measure(MeasureSpecFactory.MakeMeasureSpec(width, MeasureSpecMode.Exactly),
                MeasureSpecFactory.MakeMeasureSpec(containerHeight, MeasureSpecMode.Exactly));
            pageContainer.Layout(0, 0, width, containerHeight);
        }

        private static BottomNavigationViewEx FindBar(View pageContainer)
        {
            if (!(pageContainer?.Parent is ViewGroup root))
            {
                return null;
            }

            return Enumerable.Range(0, root.ChildCount)
                .Select(root.GetChildAt)
                .OfType<BottomNavigationViewEx>()
                .FirstOrDefault();
        }
    }
}
