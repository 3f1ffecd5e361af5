// Stand-in for MAUI Compatibility's PageExtensions (net-android): a MAUI content page as a support
// fragment. The fragment holds the page (for the host's front end, which shows MAUI pages itself);
// its Android view is a frame of the renderers that the app exports for the page's elements (as
// MAUI's compatibility layer makes them those elements' platform views); no MAUI handler draws the
// other elements on this machine. The page is shown in a window of the app (MAUI raises a page's
// appearing only there): it appears when the fragment's view is made (the fragment shown) and
// disappears when that view is destroyed (the fragment removed), as its renderer tells it when it is
// attached to and detached from the activity's window. The window's handler holds its MAUI context, as
// MAUI's Android platform gives a window: the app's services, the activity, and the window's animation
// manager, whose ticker ticks on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using AView = Android.Views.View;

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
	public static class PageExtensions
	{
		public static AndroidX.Fragment.App.Fragment CreateSupportFragment(this ContentPage view, Context context) =>
			new PageFragment(view, context);

		/// <summary>The fragment of one page.</summary>
		public class PageFragment : AndroidX.Fragment.App.Fragment
		{
			readonly Context _context;

			public PageFragment(ContentPage page, Context context)
			{
				Page = page;
				_context = context;
			}

			public ContentPage Page { get; }

			public override AView OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				var frame = new FrameLayout(_context);
				foreach (var element in Rendered(Page))
				{
					var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(element)
					               ?? Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(element, _context);
					Xamarin.Forms.Platform.Android.Platform.SetRenderer(element, renderer);
					frame.AddView(renderer.View);
				}
				if (Page.Window == null && Application.Current != null)
					new Window(Page) { Handler = new ActivityWindowHandler(_context) }.Parent = Application.Current;
				((IPageController)Page).SendAppearing();
				return frame;
			}

			public override void OnDestroyView()
			{
				((IPageController)Page).SendDisappearing();
				base.OnDestroyView();
			}

			/// <summary>The page's elements that have an exported renderer, outside those of other such elements.</summary>
			static IEnumerable<VisualElement> Rendered(Element element) =>
				((IVisualTreeElement)element).GetVisualChildren().OfType<VisualElement>().SelectMany(child =>
					Xamarin.Forms.Internals.Registrar.Registered.GetHandlerTypeForObject(child) != null ? new[] { child } : Rendered(child));
		}

		/// <summary>A window's handler on Android: the activity is its platform view.</summary>
		class ActivityWindowHandler : ElementHandler<IWindow, Context>
		{
			public ActivityWindowHandler(Context context) : base(ElementMapper) =>
				SetMauiContext(new MauiContext(new WindowServices(IPlatformApplication.Current.Services, context)));

			protected override Context CreatePlatformElement() => (Context)MauiContext.Services.GetService(typeof(Context));
		}

		/// <summary>The window's scope of the app's services.</summary>
		class WindowServices : IServiceProvider
		{
			readonly IServiceProvider _services;
			readonly Context _context;
			readonly IAnimationManager _animations = new AnimationManager(new MainThreadTicker());

			public WindowServices(IServiceProvider services, Context context)
			{
				_services = services;
				_context = context;
			}

			public object GetService(Type serviceType) =>
				serviceType == typeof(Context) ? _context
				: serviceType == typeof(IAnimationManager) ? _animations
				: _services.GetService(serviceType);
		}

		/// <summary>MAUI's ticker, ticking on the main thread (the dispatcher's timer) as Android's frames do.</summary>
		class MainThreadTicker : Ticker
		{
			readonly IDispatcherTimer _timer = Dispatcher.GetForCurrentThread().CreateTimer();

			public MainThreadTicker()
			{
				_timer.Interval = TimeSpan.FromMilliseconds(1000.0 / MaxFps);
				_timer.Tick += (_, _) => Fire?.Invoke();
			}

			public override bool IsRunning => _timer.IsRunning;

			public override void Start() => _timer.Start();

			public override void Stop() => _timer.Stop();
		}
	}
}
