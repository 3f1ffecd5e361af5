// Stand-in for Xamarin.Forms.Platform.Android's ScrollViewRenderer: a nested scroll view standing
// for a scroll view (the app's are MAUI ones).
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using AView = Android.Views.View;
using AndroidX.Core.Widget;

namespace Xamarin.Forms.Platform.Android
{
	using VisualElement = Microsoft.Maui.Controls.VisualElement;
	using IScrollViewController = Microsoft.Maui.Controls.IScrollViewController;

	public class ScrollViewRenderer : NestedScrollView, IVisualElementRenderer, IEffectControlProvider
	{
		VisualElementTracker _tracker;
		bool _disposed;

		// The obsolete form (before contexts were passed): the activity Forms was started with.
		[System.Obsolete("Use ScrollViewRenderer(Context)")]
		public ScrollViewRenderer() : this(Forms.Context)
		{
		}

		public ScrollViewRenderer(Context context) : base(context)
		{
		}

		public VisualElement Element { get; private set; }

		protected IScrollViewController Controller => Element as IScrollViewController;

		public VisualElementTracker Tracker => _tracker;

		public AView View => this;

		public ViewGroup ViewGroup => this;

		public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

		public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

		public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
		{
			Measure(widthConstraint, heightConstraint);
			return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight), new Size(40, 40));
		}

		public void SetElement(VisualElement element)
		{
			var oldElement = Element;
			Element = element;

			if (oldElement != null)
				oldElement.PropertyChanged -= HandlePropertyChanged;
			if (element != null)
				element.PropertyChanged += HandlePropertyChanged;

			_tracker ??= new VisualElementTracker(this);

			OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));
			EffectControlProvider.Register(this, oldElement, element);
		}

		public void SetLabelFor(int? id)
		{
			if (id.HasValue)
				LabelFor = id.Value;
		}

		public void UpdateLayout() => _tracker?.UpdateLayout();

		void IEffectControlProvider.RegisterEffect(Effect effect)
		{
			if (effect is PlatformEffect platformEffect)
				platformEffect.SetViews(this, this);
		}

		protected virtual void OnElementChanged(VisualElementChangedEventArgs e) => ElementChanged?.Invoke(this, e);

		protected override void Dispose(bool disposing)
		{
			if (!_disposed && disposing)
			{
				_disposed = true;
				_tracker?.Dispose();
				_tracker = null;
				if (Element != null)
				{
					Element.PropertyChanged -= HandlePropertyChanged;
					if (Platform.GetRenderer(Element) == this)
						Platform.SetRenderer(Element, null);
				}
			}

			base.Dispose(disposing);
		}

		void HandlePropertyChanged(object sender, PropertyChangedEventArgs e) => ElementPropertyChanged?.Invoke(this, e);
	}
}
