/*
 * Hosts a tabbed page as a native layout: a root relative layout that holds a page container and a
 * bottom navigation bar, built through the helper routines in BottomTabBarPageRendererUtils. When
 * an element is attached, the renderer builds the native views once, syncs the tabs with the
 * pages, shows the current page and colors the bar. Later changes to the set of child pages and to
 * properties go back through the same helpers. Tab taps arrive through the selection listener and
 * switch pages, and reselection is passed on to the element. Disposal tears down child renderers,
 * pages, their binding contexts and the native views.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using AndroidX.Core.View;
using Google.Android.Material.BottomNavigation;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Renderers;
using Naxam.Controls.Platform.Droid;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using AView = Android.Views.View;
using Color = Android.Graphics.Color;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;
using BottomNavigationViewEx = Com.Ittianyu.Bottomnavigationviewex.BottomNavigationViewEx;
using IPageController = Microsoft.Maui.Controls.IPageController;
using Page = Microsoft.Maui.Controls.Page;

[assembly: ExportRenderer(typeof(BottomTabBarPage), typeof(BottomTabBarPageRenderer))]

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// The renderer implements both listener interfaces so that it receives the bar's tap and
    /// re-tap callbacks itself.
    /// </summary>
    public class BottomTabBarPageRenderer : VisualElementRenderer<BottomTabBarPage>, BottomNavigationView.IOnNavigationItemSelectedListener,
        BottomNavigationView.IOnNavigationItemReselectedListener
    {
        /// <summary>
        /// Generated once per renderer and passed to both CreateRoot and SetupBottomBar, so the
        /// root layout and the bar setup refer to the same view id.
        /// </summary>
        private readonly int _barId;

        /// <summary>
        /// These appearance settings are static, so a value belongs to the class and applies to
        /// every instance of this renderer rather than to one page.
        /// </summary>
        public static int? ItemBackgroundResource { get; set; } = null;

        public static ColorStateList ItemIconTintList { get; set; } = null;

        public static ColorStateList ItemTextColor { get; set; } = null;

        public static Color? BackgroundColor { get; set; } = null;
        
        public static Typeface Typeface { get; set; } = null;

        /// <summary>
        /// Size of BottomNavigation Item icon in dp
        /// </summary>
        public static float? IconSize { get; set; } = null;

        /// <summary>
        /// Size of BottomNavigation Item text font in sp
        /// </summary>
        public static float? FontSize { get; set; } = null;

        /// <summary>
        /// The margins in dp of left and/or right side of items
        /// </summary>
        public static float ItemSpacing { get; set; } = 0.0f;

        /// <summary>
        /// Set icon gravity inside item
        /// </summary>
        public static ItemAlignFlags ItemAlign { get; set; }

        /// <summary>
        /// Item padding
        /// </summary>
        public static Thickness ItemPadding { get; set; }

        /// <summary>
        /// BottomNavigation background with translucent style
        /// </summary>
        public static bool IsTranslucent { get; set; } = false;

        public static bool ShouldUpdateSelectedIcon { get; }

        /// <summary>
        /// Looks up the drawable id in the app's drawable resources from the icon's file name; the
        /// selected flag does not change which icon is set.
        /// </summary>
        public static readonly Action<IMenuItem, FileImageSource, bool> DefaultMenuItemIconSetter = (menuItem, icon, selected) =>
        {
            var drawableId = ResourceManagerEx.IdFromTitle(icon, ResourceManager.DrawableClass);

            menuItem.SetIcon(drawableId);
        };

        public static Action<IMenuItem, FileImageSource, bool> MenuItemIconSetter { get; }

        /// <summary>
        /// Get or set BottomNavigation height(px)
        /// </summary>
        public static float? BottomBarHeight { get; set; }

        /// <summary>
        /// Element seen through IPageController so that appearing and disappearing can be sent when
        /// the view attaches to or detaches from the window.
        /// </summary>
        private IPageController TabbedController => Element;

        /// <summary>
        /// Keep track of previous tabIndex
        /// </summary>
        public int LastSelectedIndex { get; internal set; } = 0;


        public BottomTabBarPageRenderer(Context context) : base(context)
        {
            // Turns off automatic packaging of child elements by the base renderer, because
            // ChangePage places pages into the page container instead.
            AutoPackage = false;
            _barId = GenerateViewId();
        }


        /// <summary>
        /// Returning true tells the Android bar to show the tapped item as selected; SwitchPage
        /// does the actual page switch.
        /// </summary>
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            BottomTabBarPageRendererUtils.SwitchPage(this, item);
            return true;
        }
        public void OnNavigationItemReselected(IMenuItem item)
        {
            // Null-conditional, so a re-tap that arrives after the element was cleared does
            // nothing.
            Element?.OnTabReselected();
        }

        internal int CurrentMenuItemId { get; set; }

        /// <summary>
        /// Setup tab items from pages
        /// </summary>
        internal void SetupTabItems()
        {            
            BottomTabBarPageRendererUtils.SetupTabItems(this, _bottomNav);
        }

        /// <summary>
        /// Setup bottom navigation
        /// </summary>
        internal void SetupBottomBar()
        {
            // The helper may create or replace the bar, so its return value is stored back into
            // _bottomNav.
            _bottomNav = BottomTabBarPageRendererUtils.SetupBottomBar(this, _rootLayout, _bottomNav, _barId);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BottomTabBarPage> e)
        {
            base.OnElementChanged(e);
            
            // Handlers come off the previous element first, so an element that was swapped out no
            // longer triggers tab updates on this renderer.
            if (e.OldElement != null)
            {
                e.OldElement.ChildAdded -= PagesChanged;
                e.OldElement.ChildRemoved -= PagesChanged;
                e.OldElement.ChildrenReordered -= PagesChanged;
            }
            
            if (e.NewElement == null)
            {
                return;
            }
            
            // Every child page is set to respect the container area before any native view is
            // built.
            UpdateIgnoreContainerAreas();
            
            // The native views are built only once; a later element change reuses the existing
            // root, container and bar.
            if (_rootLayout == null)
            {
                SetupNativeView();
            }
            // Tabs are synced with the pages before the current page is shown, and this is called
            // directly because the change handlers are attached only at the end.
            BottomTabBarPageRendererUtils.HandlePagesChanged(this);
            SwitchContent(Element.CurrentPage);

            // Runs only when the bar exists; the item background drawable is applied here only and
            // not on property changes.
            _bottomNav.SomeNotNull().MatchSome(nav =>
            {
                UpdateTabColors(nav);
                UpdateTextColors(nav);
                UpdateBackground(nav);
                nav.ItemBackground = AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.menu_item_bg);

            });

            // From here on, any add, remove or reorder of child pages re-syncs the tabs through
            // PagesChanged.
            e.NewElement.ChildAdded += PagesChanged;
            e.NewElement.ChildRemoved += PagesChanged;
            e.NewElement.ChildrenReordered += PagesChanged;
        }

        private void PagesChanged(object sender, EventArgs e)
        {
            BottomTabBarPageRendererUtils.HandlePagesChanged(this);
        }
        
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Each property maps to the narrowest update, and the bar-related cases do nothing
            // while the bar has not been created.
            switch (e.PropertyName)
            {
                case nameof(Ralmetra.Controls.BottomTabBarPage.CurrentPage):
                    SwitchContent(Element.CurrentPage);
                    break;
                case nameof(Ralmetra.Controls.BottomTabBarPage.SelectedTabColor):
                case nameof( Ralmetra.Controls.BottomTabBarPage.UnselectedTabColor):
                    _bottomNav.SomeNotNull().MatchSome(UpdateTabColors);
                    break;
                case nameof(Ralmetra.Controls.BottomTabBarPage.BarBackgroundColor):
                    _bottomNav.SomeNotNull().MatchSome(UpdateBackground);
                    break;
                case nameof(Ralmetra.Controls.BottomTabBarPage.BarSelectedTextColor):
                case nameof(Ralmetra.Controls.BottomTabBarPage.BarTextColor):
                    _bottomNav.SomeNotNull().MatchSome(UpdateTextColors);
                    break;
            }
        }

        private void UpdateBackground(BottomNavigationViewEx nav)
        {
            Element.SomeNotNull().MatchSome(el =>
            {
                nav.SetBackgroundColor(el.BarBackgroundColor.ToAndroid());
            });
        }

        private void UpdateTabColors(BottomNavigationViewEx nav)
        {
            Element.SomeNotNull().MatchSome(el =>
            {
                // Android uses the first state set that matches, so a checked item gets
                // SelectedTabColor and any other enabled item gets UnselectedTabColor. For
                // example, tapping tab two checks it and turns it to the selected color, while tab
                // one, now only enabled, takes the unselected color.
                int[][] states = new int[][]
                {
                    new int[] {global::Android.Resource.Attribute.StateChecked},
                    new int[] {global::Android.Resource.Attribute.StateEnabled}
                };
                int[] colors = new int[]
                {
                    (int) el.SelectedTabColor.ToAndroid(),
                    (int) el.UnselectedTabColor.ToAndroid()
                };
                var csl = new ColorStateList(states, colors);

                nav.ItemIconTintList = csl;
            });
        }

        private void UpdateTextColors(BottomNavigationViewEx nav)
        {
            Element.SomeNotNull().MatchSome(el =>
            {
                // Same state order as the icon tint, applied to the label text:
                // BarSelectedTextColor when checked, otherwise BarTextColor while enabled.
                int[][] states = new int[][]
                {
                    new int[] {global::Android.Resource.Attribute.StateChecked},
                    new int[] {global::Android.Resource.Attribute.StateEnabled}
                };
                int[] colors = new int[]
                {
                    (int) el.BarSelectedTextColor.ToAndroid(),
                    (int) el.BarTextColor.ToAndroid()
                };
                var csl = new ColorStateList(states, colors);

                nav.ItemTextColor = csl;
            });
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Attaching to and detaching from the window are passed on as page appearing and
            // disappearing, so the page lifecycle follows the renderer's presence on screen.
            TabbedController?.SendAppearing();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            TabbedController?.SendDisappearing();
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // Size comes from the new bounds and is computed before the base layout runs.
            var width = right - left;
            var height = bottom - top;

            base.OnLayout(changed, left, top, right, bottom);

            // A zero or negative size means there is nothing to lay out yet, so the page and bar
            // layout is skipped.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            BottomTabBarPageRendererUtils.Layout(this, width, height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are removed first, so no change to the children from here on, including
                // the Clear at the end, reaches PagesChanged.
                Element.ChildAdded -= PagesChanged;
                Element.ChildRemoved -= PagesChanged;
                Element.ChildrenReordered -= PagesChanged;

                if (_rootLayout != null)
                {
                    // Native children are removed only when the root was built; pages that never
                    // got native views skip this whole teardown.
                    RemoveAllViews();

                    foreach (var child in Element.Children)
                    {
                        var renderer = Platform.GetRenderer(child);

                        if (renderer != null)
                        {
                            (renderer.View as ViewGroup)?.RemoveFromParent();
                            renderer.Dispose();
                        }

                        // Pages and binding contexts that implement IDisposable are disposed, and
                        // the binding context is then cleared so the page no longer refers to it.
                        var disposable = child as IDisposable;
                        disposable.SomeNotNull().MatchSome(d => d.Dispose());

                        disposable = child.BindingContext as IDisposable;
                        disposable.SomeNotNull().MatchSome(d => d.Dispose());

                        child.BindingContext = null;
                    }

                    if (_bottomNav != null)
                    {
                        // Listeners are cleared before the bar is disposed, so the bar stops
                        // holding and calling back into this renderer.
                        _bottomNav.SetOnNavigationItemSelectedListener(null);
                        _bottomNav.SetOnNavigationItemReselectedListener(null);
                        _bottomNav.Dispose();
                        _bottomNav = null;
                    }

                    _rootLayout.Dispose();
                    _rootLayout = null;
                }
                
                // Runs even when the native root was never built, and leaves the element with no
                // child pages.
                Element.Children.Clear();
            }

            base.Dispose(disposing);
        }

        private global::Android.Widget.RelativeLayout _rootLayout = null;
        private global::Android.Widget.FrameLayout _pageContainer = null;
        private BottomNavigationViewEx _bottomNav = null;

        private void SetupNativeView()
        {
            // CreateRoot returns the root and hands back the page container through the out
            // parameter. IsTranslucent is read at this moment, so changing it later does not
            // affect a root that already exists.
            _rootLayout = BottomTabBarPageRendererUtils.CreateRoot(
                this,
                _barId,
                GenerateViewId(),
                IsTranslucent,
                out _pageContainer);

            AddView(_rootLayout);
        }

        /// <summary>
        /// Switch page content
        /// </summary>
        /// <param name="page">New page</param>
        private void SwitchContent(Page page)
        {
            // The helper receives the container in which the page is to be shown, along with the
            // renderer and its context.
            BottomTabBarPageRendererUtils.ChangePage(this, Context, _pageContainer, page);
        }


        /// <summary>
        /// Set IgnoresContainerArea to false for all pages
        /// </summary>
        private void UpdateIgnoreContainerAreas()
        {
            foreach (var page in Element.Children)
            {
                page.IgnoresContainerArea = false;
            }
        }
    }
}
