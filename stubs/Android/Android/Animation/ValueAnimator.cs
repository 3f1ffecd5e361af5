// Stand-in for Mono.Android's Android.Animation.ValueAnimator: there is no screen to show frames on,
// so Start runs the animation through its start and end frames at once (Update for each, then the
// end event): listeners see the values they would see on a device, first and last.
using System;

namespace Android.Animation
{
	public partial class ValueAnimator : Animator
	{
		float[] _values;
		ITimeInterpolator _interpolator;

		public ValueAnimator() { }

		public long Duration { get; private set; } = 300;

		/// <summary>The current value (a boxed double).</summary>
		public object AnimatedValue { get; private set; }

		public float AnimatedFraction { get; private set; }

		public event EventHandler<AnimatorUpdateEventArgs> Update;

		public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator { _values = values };

		public void SetFloatValues(params float[] values) => _values = values;

		public ValueAnimator SetDuration(long duration)
		{
			Duration = duration;
			return this;
		}

		public void SetInterpolator(ITimeInterpolator value) => _interpolator = value;

		public override void Start()
		{
			IsRunning = true;
			OnAnimationStart();
			Step(0f);
			if (IsRunning)
				Step(1f);
			if (!IsRunning)
				return;
			IsRunning = false;
			OnAnimationEnd();
		}

		protected virtual float[] Values => _values;

		void Step(float fraction)
		{
			var values = Values;
			if (values == null || values.Length == 0)
				return;
			var progress = _interpolator?.GetInterpolation(fraction) ?? fraction;
			AnimatedFraction = progress;
			float value;
			if (values.Length == 1)
				value = values[0];
			else
			{
				var position = progress * (values.Length - 1);
				var index = Math.Min((int)position, values.Length - 2);
				var local = position - index;
				value = values[index] + (values[index + 1] - values[index]) * local;
			}
			AnimatedValue = (double)value;
			OnValue(value);
			Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
		}

		protected virtual void OnValue(float value) { }

		public class AnimatorUpdateEventArgs : EventArgs
		{
			public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
			public ValueAnimator Animation { get; }
		}
	}
}
