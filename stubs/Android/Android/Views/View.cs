// Stand-in for Mono.Android's Android.Views.View family: views keep their properties and children
// and draw nothing; the host stand-in's terminal front end reads them.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
	public partial class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper() { }
		public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { }
		protected ContextThemeWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
	}

	public partial class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }
		protected View(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public Context Context { get; }
		public ViewGroup Parent { get; internal set; }
		public virtual int Id { get; set; }
	}

	public abstract partial class ViewGroup : View
	{
		readonly List<View> _children = new List<View>();

		protected ViewGroup(Context context) : base(context) { }
		protected ViewGroup(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public int ChildCount => _children.Count;
		public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

		public virtual void AddView(View child)
		{
			child.Parent?.RemoveView(child);
			_children.Add(child);
			child.Parent = this;
		}

		public virtual void RemoveView(View child)
		{
			if (_children.Remove(child))
				child.Parent = null;
		}
	}
}
