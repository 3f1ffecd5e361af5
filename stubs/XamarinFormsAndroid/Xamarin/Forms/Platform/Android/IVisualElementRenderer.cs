// Stand-in for Xamarin.Forms.Platform.Android's IVisualElementRenderer: what the backend knows of
// a renderer. Its element is one of the app's controls, which are MAUI elements.
using System;
using System.ComponentModel;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	public interface IVisualElementRenderer : IRegisterable, IDisposable
	{
		Microsoft.Maui.Controls.VisualElement Element { get; }

		VisualElementTracker Tracker { get; }

		AView View { get; }

		ViewGroup ViewGroup { get; }

		event EventHandler<VisualElementChangedEventArgs> ElementChanged;

		event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

		SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);

		void SetElement(Microsoft.Maui.Controls.VisualElement element);

		void SetLabelFor(int? id);

		void UpdateLayout();
	}
}
