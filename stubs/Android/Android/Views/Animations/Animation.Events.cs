// Stand-in for Mono.Android's Android.Views.Animations.Animation (the older app's members): its start, end and repeat
// events (a view starting the animation tells them; nothing is animated, so it ends at once).
using System;

namespace Android.Views.Animations
{
	public abstract partial class Animation
	{
		public event EventHandler<AnimationStartEventArgs> AnimationStart;

		public event EventHandler<AnimationEndEventArgs> AnimationEnd;

		public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;

		/// <summary>Runs the animation (as a view's StartAnimation does): it starts and, drawing nothing, ends.</summary>
		internal void Run()
		{
			AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
			AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
		}

		public class AnimationStartEventArgs : EventArgs
		{
			public AnimationStartEventArgs(Animation animation) { Animation = animation; }

			public Animation Animation { get; }
		}

		public class AnimationEndEventArgs : EventArgs
		{
			public AnimationEndEventArgs(Animation animation) { Animation = animation; }

			public Animation Animation { get; }
		}

		public class AnimationRepeatEventArgs : EventArgs
		{
			public AnimationRepeatEventArgs(Animation animation) { Animation = animation; }

			public Animation Animation { get; }
		}
	}
}
