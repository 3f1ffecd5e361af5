// Stand-in for Mono.Android's Android.Animation.Animator: an animation's timing and end event.
using System;

namespace Android.Animation
{
	public abstract partial class Animator : Java.Lang.Object
	{
		public long StartDelay { get; set; }
		public bool IsRunning { get; protected set; }

		public event EventHandler AnimationStart;
		public event EventHandler AnimationEnd;
		public event EventHandler AnimationCancel;

		public abstract void Start();

		public virtual void Cancel()
		{
			if (!IsRunning)
				return;
			IsRunning = false;
			AnimationCancel?.Invoke(this, EventArgs.Empty);
			AnimationEnd?.Invoke(this, EventArgs.Empty);
		}

		protected void OnAnimationStart() => AnimationStart?.Invoke(this, EventArgs.Empty);
		protected void OnAnimationEnd() => AnimationEnd?.Invoke(this, EventArgs.Empty);
	}
}
