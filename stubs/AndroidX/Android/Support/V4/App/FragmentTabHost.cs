// Stand-in for the Support Library's Android.Support.V4.App.FragmentTabHost: a tab host whose tabs are fragments of
// the classes it was given; the current tab's fragment is made (once) and shown in the real tab content container,
// the others' taken out.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace Android.Support.V4.App
{
	public class FragmentTabHost : TabHost, TabHost.IOnTabChangeListener
	{
		readonly Dictionary<string, (Type Type, Bundle Args)> _classes = new Dictionary<string, (Type, Bundle)>();
		FragmentManager _fragmentManager;
		int _containerId;
		IOnTabChangeListener _onTabChange;
		Fragment _shown;

		public FragmentTabHost(Context context) : base(context) { }
		public FragmentTabHost(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected FragmentTabHost(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public void Setup(Context context, FragmentManager manager, int containerId)
		{
			_fragmentManager = manager;
			_containerId = containerId;
			base.SetOnTabChangedListener(this);
		}

		public new void SetOnTabChangedListener(IOnTabChangeListener listener) => _onTabChange = listener;

		public void AddTab(TabSpec tabSpec, Java.Lang.Class clss, Bundle args)
		{
			_classes[tabSpec.Tag] = (clss.Type, args);
			AddTab(tabSpec);
		}

		public virtual void OnTabChanged(string tabId)
		{
			if (_fragmentManager != null && _classes.TryGetValue(tabId, out var tab))
			{
				var fragment = _fragmentManager.FindFragmentByTag(tabId) as Fragment;
				var transaction = _fragmentManager.BeginTransaction();
				if (_shown != null && _shown != fragment)
					transaction.Remove(_shown);
				if (fragment == null || fragment != _shown)
				{
					fragment ??= (Fragment)Activator.CreateInstance(tab.Type);
					if (fragment.Arguments == null)
						fragment.Arguments = tab.Args;
					_fragmentManager.AddTagged(tabId, fragment);
					transaction.Add(_containerId, fragment);
				}
				transaction.Commit();
				_shown = fragment;
			}
			_onTabChange?.OnTabChanged(tabId);
		}
	}
}
