// Stand-in for Xamarin.Forms.Platform.Android's Platform: which renderer stands for an element (the
// app's MAUI controls, or Forms elements), and renderers made from the exported renderer types
// (ExportRenderer) or a plain default.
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
			var renderer = rendererType != null && typeof(IFormsElementRenderer).IsAssignableFrom(rendererType)
				? (IFormsElementRenderer)NewRenderer(rendererType, context)
				: new DefaultRenderer(context);
			renderer.SetFormsElement(element);
			return (IVisualElementRenderer)renderer;
		}

		// The app's own controls are MAUI elements: their renderers are kept here, made the same way.
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Microsoft.Maui.Controls.VisualElement, IVisualElementRenderer> _mauiRenderers =
			new System.Runtime.CompilerServices.ConditionalWeakTable<Microsoft.Maui.Controls.VisualElement, IVisualElementRenderer>();

		public static IVisualElementRenderer GetRenderer(Microsoft.Maui.Controls.VisualElement bindable) =>
			bindable != null && _mauiRenderers.TryGetValue(bindable, out var renderer) ? renderer : null;

		public static void SetRenderer(Microsoft.Maui.Controls.VisualElement bindable, IVisualElementRenderer value)
		{
			_mauiRenderers.Remove(bindable);
			if (value != null)
				_mauiRenderers.Add(bindable, value);
		}

		public static IVisualElementRenderer CreateRendererWithContext(Microsoft.Maui.Controls.VisualElement element, Context context)
		{
			var rendererType = Registrar.Registered.GetHandlerTypeForObject(element);
			var renderer = rendererType != null && typeof(IVisualElementRenderer).IsAssignableFrom(rendererType)
				? (IVisualElementRenderer)NewRenderer(rendererType, context)
				: new DefaultMauiRenderer(context);
			renderer.SetElement(element);
			return renderer;
		}

		// A renderer made with the context, or (an older one, written before contexts were passed)
		// without it, as Forms makes them.
		static object NewRenderer(Type rendererType, Context context) =>
			rendererType.GetConstructor(new[] { typeof(Context) }) != null
				? Activator.CreateInstance(rendererType, context)
				: Activator.CreateInstance(rendererType);

		internal class DefaultMauiRenderer : VisualElementRenderer<Microsoft.Maui.Controls.VisualElement>
		{
			public DefaultMauiRenderer(Context context) : base(context)
			{
			}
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
