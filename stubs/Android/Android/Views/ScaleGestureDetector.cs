// Stand-in for Mono.Android's Android.Views.ScaleGestureDetector: a pinch needs two fingers, and the
// front end's touches have one, so the detector sees touches and reports the span between fingers (none).
using Android.Content;

namespace Android.Views
{
	public partial class ScaleGestureDetector : Java.Lang.Object
	{
		readonly IOnScaleGestureListener _listener;

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { _listener = listener; }

		public bool IsInProgress { get; private set; }
		public float CurrentSpan { get; private set; }
		public float PreviousSpan { get; private set; }
		public float ScaleFactor => PreviousSpan > 0 ? CurrentSpan / PreviousSpan : 1f;

		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.PointerCount < 2 && IsInProgress)
			{
				IsInProgress = false;
				_listener.OnScaleEnd(this);
			}
			return true;
		}

		public interface IOnScaleGestureListener : Android.Runtime.IJavaObject
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}
	}
}
