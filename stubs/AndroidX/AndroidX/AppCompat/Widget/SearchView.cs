// Stand-in for Xamarin.AndroidX.AppCompat's AndroidX.AppCompat.Widget.SearchView: a search field that
// keeps its query and tells its listener and event handlers when the query changes or is submitted
// (SetQuery is how the app, and the host, type into it).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.AppCompat.Widget
{
	public partial class SearchView : Android.Widget.LinearLayout
	{
		IOnQueryTextListener _listener;

		public SearchView(Context context) : base(context) { }
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected SearchView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public string Query { get; private set; } = string.Empty;

		public bool Iconified { get; set; } = true;

		public bool IconifiedByDefault { get; private set; } = true;

		public int MaxWidth { get; set; }

		public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

		public void SetIconifiedByDefault(bool iconified)
		{
			IconifiedByDefault = iconified;
			Iconified = iconified;
		}

		public void SetOnQueryTextListener(IOnQueryTextListener listener) => _listener = listener;

		/// <summary>Sets the query (a change is told as Android tells one); with submit, submits it too.</summary>
		public void SetQuery(string query, bool submit)
		{
			query ??= string.Empty;
			if (query != Query)
			{
				Query = query;
				var changeArgs = new QueryTextChangeEventArgs(false, query);
				QueryTextChange?.Invoke(this, changeArgs);
				_listener?.OnQueryTextChange(query);
			}

			if (submit && query.Length > 0)
			{
				QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, query));
				_listener?.OnQueryTextSubmit(query);
			}
		}

		public interface IOnQueryTextListener : IJavaObject
		{
			bool OnQueryTextChange(string newText);
			bool OnQueryTextSubmit(string query);
		}

		public partial class QueryTextChangeEventArgs : EventArgs
		{
			public QueryTextChangeEventArgs(bool handled, string newText)
			{
				Handled = handled;
				NewText = newText;
			}

			public bool Handled { get; set; }
			public string NewText { get; }
		}

		public partial class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs(bool handled, string query)
			{
				Handled = handled;
				Query = query;
			}

			public bool Handled { get; set; }
			public string Query { get; }
		}
	}
}
