// Stand-in for Xamarin.Forms.Platform.Android's ViewRenderer<TView, TNativeView>: a renderer whose
// element is shown by one native Android view (its Control), kept as this view group's child.
using System.ComponentModel;
using Android.Content;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
		where TView : class
		where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context)
		{
		}

		// The obsolete form (before contexts were passed): the activity Forms was started with.
		[System.Obsolete("Use ViewRenderer(Context)")]
		protected ViewRenderer() : this(Forms.Context)
		{
		}

		public TNativeView Control { get; private set; }

		protected virtual TNativeView CreateNativeControl() => default(TNativeView);

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null)
				RemoveView(Control);

			Control = control;
			if (control != null)
				AddView(control);

			UpdateIsEnabled();
		}

		public override SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
		{
			if (Control == null)
				return base.GetDesiredSize(widthConstraint, heightConstraint);

			Control.Measure(widthConstraint, heightConstraint);
			return new SizeRequest(new Size(Control.MeasuredWidth, Control.MeasuredHeight), MinimumSize());
		}

		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null && Control != null)
				UpdateIsEnabled();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
				UpdateIsEnabled();
			base.OnElementPropertyChanged(sender, e);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
			Control?.Layout(0, 0, r - l, b - t);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Control != null)
			{
				RemoveView(Control);
				Control.Dispose();
				Control = null;
			}

			base.Dispose(disposing);
		}

		void UpdateIsEnabled()
		{
			if (Control == null)
				return;
			switch (Element)
			{
				case VisualElement formsElement:
					Control.Enabled = formsElement.IsEnabled;
					break;
				case Microsoft.Maui.Controls.VisualElement mauiElement:
					Control.Enabled = mauiElement.IsEnabled;
					break;
			}
		}
	}

	// Stand-in for the non-generic ViewRenderer: a Forms view shown by a plain Android view.
	public class ViewRenderer : ViewRenderer<Xamarin.Forms.View, AView>
	{
		public ViewRenderer(Context context) : base(context)
		{
		}
	}
}
