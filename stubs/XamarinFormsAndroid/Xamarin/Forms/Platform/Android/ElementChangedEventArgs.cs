// Stand-in for Xamarin.Forms.Platform.Android's ElementChangedEventArgs<T>: the element a renderer
// had and the one it has now. The element may be a Forms or a MAUI control (the app's controls
// are MAUI ones).
using System;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement NewElement { get; private set; }

		public TElement OldElement { get; private set; }
	}
}
