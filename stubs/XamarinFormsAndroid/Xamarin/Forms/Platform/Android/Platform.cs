// Stand-in for Xamarin.Forms.Platform.Android's Platform: which renderer stands for an element,
// and renderers made from the exported renderer types (ExportRenderer) or a plain default.
using System;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public class Platform
	{
		public static readonly BindableProperty RendererProperty =
			BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), default(IVisualElementRenderer));

		public static IVisualElementRenderer GetRenderer(VisualElement bindable) =>
			(IVisualElementRenderer)bindable?.GetValue(RendererProperty);

		public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) =>
			bindable.SetValue(RendererProperty, value);

		public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
		{
			var rendererType = Registrar.Registered.GetHandlerTypeForObject(element);
			var renderer = rendererType != null && typeof(IVisualElementRenderer).IsAssignableFrom(rendererType)
				? (IVisualElementRenderer)Activator.CreateInstance(rendererType, context)
				: new DefaultRenderer(context);
			renderer.SetElement(element);
			return renderer;
		}

		// The renderer of an element no exported renderer stands for: a view group of its children.
		internal class DefaultRenderer : VisualElementRenderer<VisualElement>
		{
			public DefaultRenderer(Context context) : base(context)
			{
			}
		}
	}
}
