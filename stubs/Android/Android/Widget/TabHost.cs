// Stand-in for Mono.Android's Android.Widget.TabHost and TabWidget: tabs, each with a tag and an indicator view
// (put into the tab widget); one is current (SetCurrentTab, or a front end's tap on its indicator), and the tab
// change listener hears the tag of each new one.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class TabHost : FrameLayout
	{
		readonly List<TabSpec> _tabs = new List<TabSpec>();
		IOnTabChangeListener _listener;
		TabWidget _tabWidget;

		public TabHost(Context context) : base(context) { }
		public TabHost(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected TabHost(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		int _currentTab = -1;

		public int CurrentTab { get => _currentTab; set => SetCurrentTab(value); }

		public string CurrentTabTag => CurrentTab >= 0 && CurrentTab < _tabs.Count ? _tabs[CurrentTab].Tag : null;

		public TabWidget TabWidget => _tabWidget ??= FindViewById<TabWidget>(Android.Resource.Id.Tabs);

		public TabSpec NewTabSpec(string tag) => new TabSpec(tag);

		public virtual void AddTab(TabSpec tabSpec)
		{
			_tabs.Add(tabSpec);
			TabWidget?.AddView(tabSpec.IndicatorView);
			if (CurrentTab == -1)
				SetCurrentTab(0);
		}

		public void SetOnTabChangedListener(IOnTabChangeListener listener) => _listener = listener;

		public void SetCurrentTabByTag(string tag)
		{
			var index = _tabs.FindIndex(tab => tab.Tag == tag);
			if (index >= 0)
				SetCurrentTab(index);
		}

		public virtual void SetCurrentTab(int index)
		{
			if (index < 0 || index >= _tabs.Count || index == CurrentTab)
				return;
			_currentTab = index;
			_listener?.OnTabChanged(CurrentTabTag);
		}

		public interface IOnTabChangeListener : IJavaObject
		{
			void OnTabChanged(string tabId);
		}

		public class TabSpec : Java.Lang.Object
		{
			internal TabSpec(string tag) { Tag = tag; }

			public string Tag { get; }

			public View IndicatorView { get; private set; }

			public TabSpec SetIndicator(View view)
			{
				IndicatorView = view;
				return this;
			}

			public TabSpec SetContent(int viewId) => this;
		}
	}

	public partial class TabWidget : LinearLayout
	{
		public TabWidget(Context context) : base(context) { }
		public TabWidget(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected TabWidget(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int TabCount => ChildCount;

		public View GetChildTabViewAt(int index) => GetChildAt(index);
	}
}
