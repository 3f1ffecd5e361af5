// Stand-in for Mono.Android's Android.Views.ViewTreeObserver: keeps the global-layout listeners of
// a view tree and calls them after a view in the tree is laid out.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Views
{
	public sealed partial class ViewTreeObserver : Java.Lang.Object
	{
		readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

		internal ViewTreeObserver() { }

		public bool IsAlive => true;

		public event EventHandler GlobalLayout;

		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Add(listener);
		public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => _listeners.Remove(victim);
		public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim) => _listeners.Remove(victim);

		public void DispatchOnGlobalLayout()
		{
			foreach (var listener in _listeners.ToList())
				listener.OnGlobalLayout();
			GlobalLayout?.Invoke(this, EventArgs.Empty);
		}

		public interface IOnGlobalLayoutListener : Android.Runtime.IJavaObject
		{
			void OnGlobalLayout();
		}
	}
}
