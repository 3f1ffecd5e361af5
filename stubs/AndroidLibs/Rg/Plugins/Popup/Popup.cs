// Stand-in for Rg.Plugins.Popup's Android Popup: the popup pages on screen (those whose renderer is
// attached to a window, newest last) and the back button, which goes to the top popup first.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup
{
	public static class Popup
	{
		static readonly List<PopupPage> _popupStack = new List<PopupPage>();

		public static Context Context { get; private set; }

		public static IReadOnlyList<PopupPage> PopupStack
		{
			get
			{
				lock (_popupStack)
				{
					return _popupStack.ToList();
				}
			}
		}

		public static void Init(Context context)
		{
			Context = context;
		}

		/// <summary>
		/// With a popup on screen the back press is the top popup's: unless its page handles it, the popup
		/// is closed; either way true. With none, the handler runs and the answer is false.
		/// </summary>
		public static bool SendBackPressed(Action backPressedHandler = null)
		{
			var top = PopupStack.LastOrDefault();
			if (top == null)
			{
				backPressedHandler?.Invoke();
				return false;
			}

			if (!top.SendBackButtonPressed())
			{
				Remove(top);
			}

			return true;
		}

		internal static void Add(PopupPage page)
		{
			lock (_popupStack)
			{
				_popupStack.Remove(page);
				_popupStack.Add(page);
			}
		}

		internal static void Remove(PopupPage page)
		{
			lock (_popupStack)
			{
				_popupStack.Remove(page);
			}
		}
	}
}
