// Stand-in for Mono.Android's Android.Widget.Toast: a short message; shown toasts are kept in order
// so a front end can print them.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Widget
{
	public partial class Toast : Java.Lang.Object
	{
		static readonly List<Toast> History = new List<Toast>();

		public Toast(Context context) { Context = context; }

		public Context Context { get; }
		public string Text { get; private set; }
		public ToastLength Duration { get; set; }

		/// <summary>Raised when a toast shows (the front end prints it).</summary>
		public static event EventHandler<Toast> Shown;

		/// <summary>The toasts shown so far, oldest first.</summary>
		public static IReadOnlyList<Toast> ShownToasts
		{
			get { lock (History) return History.ToArray(); }
		}

		public void SetText(string s) => Text = s;

		public static Toast MakeText(Context context, string text, ToastLength duration) =>
			new Toast(context) { Text = text, Duration = duration };

		public void Show()
		{
			lock (History)
				History.Add(this);
			Shown?.Invoke(this, this);
		}

		public void Cancel()
		{
			lock (History)
				History.Remove(this);
		}
	}
}
