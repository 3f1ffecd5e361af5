// Stand-in for Mono.Android's Android.Widget.SeekBar: a progress the user drags (a front end drags
// it through Drag); its listener and events hear the start, the changes and the stop.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public partial class SeekBar : AbsSeekBar
	{
		IOnSeekBarChangeListener _listener;

		public SeekBar(Context context) : base(context) { }
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => _listener = l;

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
		public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

		/// <summary>The user drags the thumb to a progress: start, change (from the user), stop.</summary>
		public void Drag(int progress)
		{
			_listener?.OnStartTrackingTouch(this);
			StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
			SetProgressCore(progress, true);
			_listener?.OnStopTrackingTouch(this);
			StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
		}

		private protected override void OnProgressRefresh(int progress, bool fromUser)
		{
			_listener?.OnProgressChanged(this, progress, fromUser);
			ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, fromUser));
		}

		public interface IOnSeekBarChangeListener : IJavaObject
		{
			void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
			void OnStartTrackingTouch(SeekBar seekBar);
			void OnStopTrackingTouch(SeekBar seekBar);
		}

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
			{
				SeekBar = seekBar;
				Progress = progress;
				FromUser = fromUser;
			}

			public SeekBar SeekBar { get; }
			public int Progress { get; }
			public bool FromUser { get; }
		}

		public class StartTrackingTouchEventArgs : EventArgs
		{
			public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
			public SeekBar SeekBar { get; }
		}

		public class StopTrackingTouchEventArgs : EventArgs
		{
			public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
			public SeekBar SeekBar { get; }
		}
	}
}
