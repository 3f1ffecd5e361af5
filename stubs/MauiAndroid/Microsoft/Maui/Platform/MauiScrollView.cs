// Stand-in for MAUI's net-android MauiScrollView: a nested (vertical) scroll view; for horizontal
// scrolling its first child is a horizontal scroll view that holds the content.
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;

namespace Microsoft.Maui.Platform
{
	public class MauiScrollView : NestedScrollView
	{
		HorizontalScrollView _hScrollView;
		View _content;

		public MauiScrollView(Context context) : base(context)
		{
		}

		public MauiScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public MauiScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public ScrollOrientation Orientation { get; private set; } = ScrollOrientation.Vertical;

		public void SetOrientation(ScrollOrientation orientation)
		{
			Orientation = orientation;
			var horizontal = orientation == ScrollOrientation.Horizontal || orientation == ScrollOrientation.Both;

			if (horizontal && _hScrollView == null)
			{
				_hScrollView = new HorizontalScrollView(Context);
				RemoveAllViews();
				if (_content != null)
					_hScrollView.AddView(_content);
				AddView(_hScrollView);
			}
			else if (!horizontal && _hScrollView != null)
			{
				_hScrollView.RemoveAllViews();
				RemoveAllViews();
				_hScrollView = null;
				if (_content != null)
					AddView(_content);
			}
		}

		public void SetContent(View content)
		{
			var holder = (ViewGroup)_hScrollView ?? this;
			if (_content != null)
				holder.RemoveView(_content);
			_content = content;
			if (content != null)
				holder.AddView(content);
		}
	}
}
