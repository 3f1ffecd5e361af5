/*
 * A list view, derived from ScrollDisabledListView, that can cap its measured height. It also
 * changes how scrolling and animated redraws run when DeviceHardwareUtils reports IsInkBook
 * without IsInkBookExplore or IsInkBookCalypso. On those devices, ScrollTo and ScrollBy write
 * View's private scroll fields through Java reflection and post a plain invalidate, and
 * PostInvalidateOnAnimation does nothing. On all other devices, every override defers to the base.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Rect = global::Android.Graphics.Rect;
using View = global::Android.Views.View;

namespace Ralmetra.Controls
{
	public class CustomListView : ScrollDisabledListView
	{
		private int? _maxHeight;

		public CustomListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			Initialize();
		}

		public CustomListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Initialize();
		}

		public CustomListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public CustomListView(Context context) : base(context)
		{
			Initialize();
		}

		protected CustomListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		void Initialize()
		{

		}

		/// <summary>
		/// Null removes the cap. A layout is requested so OnMeasure reapplies the new value.
		/// </summary>
		public void SetMaxHeight(int? maxHeight)
		{
			_maxHeight = maxHeight;
			RequestLayout();
			Invalidate();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			// The cap only shrinks the height: a list measuring 800 with a cap of 500 is set to
			// 500, while one measuring 300 stays at 300.
			if (_maxHeight.HasValue && _maxHeight.Value < MeasuredHeight)
			{
				SetMeasuredDimension(MeasuredWidth, _maxHeight.Value);
			}
		}

		public override void ScrollTo(int x, int y)
		{
			if ((DeviceHardwareUtils.IsInkBook && !DeviceHardwareUtils.IsInkBookExplore && !DeviceHardwareUtils.IsInkBookCalypso) == true)
			{
				InkBookScrollTo(x, y);
			}
			else { base.ScrollTo(x, y); }          
		}

		public override void ScrollBy(int x, int y)
		{
			if ((DeviceHardwareUtils.IsInkBook && !DeviceHardwareUtils.IsInkBookExplore && !DeviceHardwareUtils.IsInkBookCalypso) == true)
			{
				// Relative offsets are turned into absolute targets from the current ScrollX and
				// ScrollY, because the reflective path only sets absolute values.
				int newScrollX = this.ScrollX + x;
				int newScrollY = this.ScrollY + y;
				this.InkBookScrollTo(newScrollX, newScrollY);
			}
			else { base.ScrollBy(x, y); }
		}

		public override void Invalidate(int l, int t, int r, int b)
		{
			base.Invalidate(l, t, r, b);
		}
		public override void Invalidate()
		{
			base.Invalidate();
		}

		public override void Invalidate(Rect dirty)
		{
			base.Invalidate(dirty);
		}

		public override void PostInvalidate()
		{
			base.PostInvalidate();
		}

		public override void PostInvalidate(int left, int top, int right, int bottom)
		{
			base.PostInvalidate(left, top, right, bottom);
		}
		public override void PostInvalidateOnAnimation()
		{
			// Animated invalidation is dropped entirely on the matching devices, while plain
			// Invalidate and PostInvalidate still go through.
			if (!(DeviceHardwareUtils.IsInkBook && !DeviceHardwareUtils.IsInkBookExplore && !DeviceHardwareUtils.IsInkBookCalypso))
			{
				base.PostInvalidateOnAnimation();
			}
		}

		public override void PostInvalidateOnAnimation(int left, int top, int right, int bottom)
		{
			if (!(DeviceHardwareUtils.IsInkBook && !DeviceHardwareUtils.IsInkBookExplore && !DeviceHardwareUtils.IsInkBookCalypso))
			{
				base.PostInvalidateOnAnimation(left, top, right, bottom);
			}
		}

		private bool InkBookScrollTo(int x, int y)
		{
			try
			{
				// Looks the fields up on android.view.View, where mScrollX and mScrollY are
				// declared, and makes them writable. Assigning them directly skips the rest of
				// View.ScrollTo's work, such as calling OnScrollChanged.
				Java.Lang.Class c = Java.Lang.Class.FromType(typeof(View));
				Java.Lang.Reflect.Field fieldScrollX = c.GetDeclaredField("mScrollX");
				Java.Lang.Reflect.Field fieldScrollY = c.GetDeclaredField("mScrollY");
				fieldScrollX.Accessible = true;
				fieldScrollX.SetInt(this, x);
				fieldScrollY.Accessible = true;
				fieldScrollY.SetInt(this, y);
				// Posts a redraw so the new offsets are drawn.
				PostInvalidate();
				return true;
			}
			catch (Exception)
			{
				// Any reflection failure is swallowed and reported as false. The callers ignore
				// this result, so the scroll simply does not happen.
				return false;
			}
		}
	}
}
