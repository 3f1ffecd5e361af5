// Stand-in for Xamarin.Forms.Platform.Android's VisualElementRenderer<TElement>: an Android view
// group standing for one element, kept in step with the element's properties. The element may be
// a Forms or a MAUI control (the app's own controls are MAUI ones); nothing is drawn.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	// A renderer that takes a Forms element (the backend's own kind; the app's controls are MAUI ones).
	internal interface IFormsElementRenderer
	{
		void SetFormsElement(VisualElement element);
	}

	public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer, IEffectControlProvider, IFormsElementRenderer
		where TElement : class
	{
		VisualElementTracker _tracker;
		bool _disposed;

		protected VisualElementRenderer(Context context) : base(context)
		{
		}

		public TElement Element { get; private set; }

		// Whether the children of the element get renderers of their own, added to this view group.
		protected bool AutoPackage { get; set; } = true;

		public VisualElementTracker Tracker => _tracker;

		public AView View => this;

		public ViewGroup ViewGroup => this;

		Microsoft.Maui.Controls.VisualElement IVisualElementRenderer.Element => Element as Microsoft.Maui.Controls.VisualElement;

		public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

		public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

		public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
		{
			Measure(widthConstraint, heightConstraint);
			return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight), MinimumSize());
		}

		public void SetElement(TElement element)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));

			var oldElement = Element;
			Element = element;

			if (oldElement is INotifyPropertyChanged oldNotifier)
				oldNotifier.PropertyChanged -= OnElementPropertyChanged;
			if (element is INotifyPropertyChanged notifier)
				notifier.PropertyChanged += OnElementPropertyChanged;

			if (AutoPackage && element is Layout layout)
			{
				foreach (var child in layout.Children)
				{
					if (child is VisualElement visualChild && Platform.GetRenderer(visualChild) == null)
					{
						var childRenderer = Platform.CreateRendererWithContext(visualChild, Context);
						Platform.SetRenderer(visualChild, childRenderer);
						AddView(childRenderer.View);
					}
				}
			}
			else if (AutoPackage && element is Microsoft.Maui.IVisualTreeElement tree)
			{
				// A MAUI element's children (a layout's views, a content view's or page's content)
				// are shown by renderers of their own, as Forms packages an element's children.
				foreach (var child in tree.GetVisualChildren())
				{
					if (child is Microsoft.Maui.Controls.VisualElement visualChild && Platform.GetRenderer(visualChild) == null)
					{
						var childRenderer = Platform.CreateRendererWithContext(visualChild, Context);
						Platform.SetRenderer(visualChild, childRenderer);
						AddView(childRenderer.View);
					}
				}
			}

			_tracker ??= new VisualElementTracker(this);

			OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
			SetContentDescription();
			EffectControlProvider.Register(this, oldElement, element);
		}

		void IFormsElementRenderer.SetFormsElement(VisualElement element)
		{
			if (!(element is TElement typed))
				throw new ArgumentException($"Element is not of type {typeof(TElement)}", nameof(element));
			SetElement(typed);
		}

		void IVisualElementRenderer.SetElement(Microsoft.Maui.Controls.VisualElement element)
		{
			if (!(element is TElement typed))
				throw new ArgumentException($"Element is not of type {typeof(TElement)}", nameof(element));
			SetElement(typed);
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

		protected virtual Size MinimumSize() => new Size();

		// What accessibility services read for the element: its automation name (and help text), or for
		// a MAUI element its semantic description (and hint).
		protected virtual void SetContentDescription()
		{
			string name = null, help = null;
			switch (Element)
			{
				case BindableObject formsElement:
					name = AutomationProperties.GetName(formsElement);
					help = AutomationProperties.GetHelpText(formsElement);
					break;
				case Microsoft.Maui.Controls.BindableObject mauiElement:
					name = Microsoft.Maui.Controls.SemanticProperties.GetDescription(mauiElement);
					help = Microsoft.Maui.Controls.SemanticProperties.GetHint(mauiElement);
					break;
			}
			if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(help))
				ContentDescription = string.IsNullOrEmpty(help) ? name : string.IsNullOrEmpty(name) ? help : $"{name}. {help}";
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
			UpdateBackgroundColor();
			UpdateBackground();
			ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement as Microsoft.Maui.Controls.VisualElement, e.NewElement as Microsoft.Maui.Controls.VisualElement));
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName || e.PropertyName == "BackgroundColor")
				UpdateBackgroundColor();
			else if (e.PropertyName == VisualElement.BackgroundProperty.PropertyName)
				UpdateBackground();

			ElementPropertyChanged?.Invoke(this, e);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (var i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				child.Layout(0, 0, r - l, b - t);
			}
		}

		protected virtual void UpdateBackgroundColor()
		{
			switch (Element)
			{
				case VisualElement formsElement when formsElement.BackgroundColor != Color.Default:
					SetBackgroundColor(formsElement.BackgroundColor.ToAndroid());
					break;
				case Microsoft.Maui.Controls.VisualElement mauiElement when mauiElement.BackgroundColor != null:
					SetBackgroundColor(mauiElement.BackgroundColor.ToAndroid());
					break;
			}
		}

		protected virtual void UpdateBackground()
		{
			if (Element is VisualElement formsElement && formsElement.Background is SolidColorBrush brush && brush.Color != Color.Default)
				SetBackgroundColor(brush.Color.ToAndroid());
		}

		protected override void Dispose(bool disposing)
		{
			if (_disposed)
				return;
			_disposed = true;

			if (disposing)
			{
				_tracker?.Dispose();
				_tracker = null;

				if (Element is INotifyPropertyChanged notifier)
					notifier.PropertyChanged -= OnElementPropertyChanged;
				if (Element is VisualElement formsElement && Platform.GetRenderer(formsElement) == this)
					Platform.SetRenderer(formsElement, null);
				else if (Element is Microsoft.Maui.Controls.VisualElement mauiElement && Platform.GetRenderer(mauiElement) == this)
					Platform.SetRenderer(mauiElement, null);
			}

			base.Dispose(disposing);
		}
	}
}
