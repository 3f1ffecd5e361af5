// Stand-in for Mono.Android's Android.Views.KeyEvent: a key's action and code.
namespace Android.Views
{
	public partial class KeyEvent : InputEvent
	{
		readonly long _eventTime;

		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat)
			: this(action, code)
		{
			DownTime = downTime;
			_eventTime = eventTime;
			RepeatCount = repeat;
		}

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		public long DownTime { get; }
		public override long EventTime => _eventTime;
		public int RepeatCount { get; }
	}
}
