using Microsoft.Maui;
using Optional;

namespace Ralmetra.Droid.Extensions
{
    /// <summary>
    /// A handler's virtual (cross-platform) view and native (Android) view, each None while the
    /// handler has none (before it is connected, after it is disconnected).
    /// </summary>
    public static class HandlerExtensions
    {
        public static Option<TVirtualView> VirtualControl<TVirtualView, TPlatformView>(
            this Microsoft.Maui.Handlers.ViewHandler<TVirtualView, TPlatformView> handler)
            where TVirtualView : class, IView
            where TPlatformView : class =>
            handler.VirtualView.SomeNotNull();

        public static Option<TPlatformView> NativeControl<TVirtualView, TPlatformView>(
            this Microsoft.Maui.Handlers.ViewHandler<TVirtualView, TPlatformView> handler)
            where TVirtualView : class, IView
            where TPlatformView : class =>
            handler.PlatformView.SomeNotNull();
    }
}
