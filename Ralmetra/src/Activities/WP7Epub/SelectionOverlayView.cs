/*
 * Turns raw touches on the view into point events for selection handling. Down, move, up and
 * cancel are reported with the touch position relative to the view and are consumed. Other actions
 * go to the base view.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using View = global::Android.Views.View;
using PointF = System.Drawing.PointF;

namespace Ralmetra.Activities.WP7Epub
{
	public class SelectionOverlayView : View
	{
		/// <summary>
		/// Held weakly so the view does not keep its context alive.
		/// </summary>
		protected WeakReference<Context> _context;

		public event Action<PointF> Down;
		public event Action<PointF> Up;
		public event Action<PointF> Leave;
		public event Action<PointF> Move;

		public SelectionOverlayView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public SelectionOverlayView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		void Initialize(Context context)
		{
			_context = new WeakReference<Context>(context);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			float x = e.GetX();
			float y = e.GetY();

			var pointer = new PointF(x, y);

			// Cancel is reported as Leave. Returning true for Down is what lets Android deliver
			// the following Move and Up events to this view.
			switch (e.Action)
			{
				case MotionEventActions.Down:				
					Down?.Invoke(pointer);
					return true;

				case MotionEventActions.Move:
					Move?.Invoke(pointer);
					return true;

				case MotionEventActions.Up:
					Up?.Invoke(pointer);
					return true;

				case MotionEventActions.Cancel:
					Leave?.Invoke(pointer);
					return true;

				default:
					return base.OnTouchEvent(e);
			}
		}
	}
}
