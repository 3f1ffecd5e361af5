// Stand-in for Xamarin.Forms.Platform.Android's VisualElementTracker: keeps a renderer's view at
// the bounds, opacity and visibility its element (a MAUI control) has.
using System;
using System.ComponentModel;

namespace Xamarin.Forms.Platform.Android
{
	using VisualElement = Microsoft.Maui.Controls.VisualElement;

	public class VisualElementTracker : IDisposable
	{
		readonly IVisualElementRenderer _renderer;
		VisualElement _element;
		bool _disposed;

		public VisualElementTracker(IVisualElementRenderer renderer)
		{
			_renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
			_renderer.ElementChanged += RendererOnElementChanged;
			SetElement(null, renderer.Element);
		}

		public void UpdateLayout()
		{
			var view = _renderer.View;
			if (_disposed || _element == null || view == null)
				return;

			var context = view.Context;
			var bounds = _element.Bounds;
			var left = (int)context.ToPixels(bounds.X);
			var top = (int)context.ToPixels(bounds.Y);
			var right = left + (int)context.ToPixels(bounds.Width);
			var bottom = top + (int)context.ToPixels(bounds.Height);
			view.Layout(left, top, right, bottom);
			view.Alpha = (float)_element.Opacity;
			view.Visibility = _element.IsVisible ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Invisible;
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			_renderer.ElementChanged -= RendererOnElementChanged;
			SetElement(_element, null);
		}

		void RendererOnElementChanged(object sender, VisualElementChangedEventArgs e) => SetElement(e.OldElement, e.NewElement);

		void SetElement(VisualElement oldElement, VisualElement newElement)
		{
			if (oldElement != null)
				oldElement.PropertyChanged -= ElementOnPropertyChanged;
			_element = newElement;
			if (newElement != null)
				newElement.PropertyChanged += ElementOnPropertyChanged;
		}

		void ElementOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == VisualElement.XProperty.PropertyName || e.PropertyName == VisualElement.YProperty.PropertyName
				|| e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName
				|| e.PropertyName == VisualElement.OpacityProperty.PropertyName || e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
				UpdateLayout();
		}
	}
}
