// Stand-in for Xamarin.Forms.Platform.Android's VisualElementChangedEventArgs: the element (one of
// the app's MAUI controls) a renderer had and the one it has now.
namespace Xamarin.Forms.Platform.Android
{
	public class VisualElementChangedEventArgs : ElementChangedEventArgs<Microsoft.Maui.Controls.VisualElement>
	{
		public VisualElementChangedEventArgs(Microsoft.Maui.Controls.VisualElement oldElement, Microsoft.Maui.Controls.VisualElement newElement) : base(oldElement, newElement)
		{
		}
	}
}
