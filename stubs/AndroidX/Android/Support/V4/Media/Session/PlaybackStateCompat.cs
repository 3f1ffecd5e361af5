// Stand-in for Xamarin.AndroidX.Media's Android.Support.V4.Media.Session.PlaybackStateCompat: the
// state, position, speed, actions and custom actions a builder set.
using System.Collections.Generic;

namespace Android.Support.V4.Media.Session
{
	public partial class PlaybackStateCompat : Java.Lang.Object
	{
		public const int StateNone = 0;
		public const int StatePaused = 2;
		public const int StatePlaying = 3;
		public const int StateBuffering = 6;
		public const int StateError = 7;

		public const long ActionPause = 2L;
		public const long ActionPlay = 4L;
		public const long ActionSkipToPrevious = 16L;
		public const long ActionSkipToNext = 32L;
		public const long ActionPlayFromSearch = 2048L;

		PlaybackStateCompat(Builder builder)
		{
			State = builder.BuiltState;
			Position = builder.BuiltPosition;
			PlaybackSpeed = builder.BuiltSpeed;
			LastPositionUpdateTime = builder.BuiltUpdateTime;
			Actions = builder.BuiltActions;
			ErrorCode = builder.BuiltErrorCode;
			ErrorMessage = builder.BuiltErrorMessage;
			CustomActions = new List<CustomAction>(builder.BuiltCustomActions);
		}

		public int State { get; }
		public long Position { get; }
		public float PlaybackSpeed { get; }
		public long LastPositionUpdateTime { get; }
		public long Actions { get; }
		public int ErrorCode { get; }
		public string ErrorMessage { get; }
		public IList<CustomAction> CustomActions { get; }

		public partial class Builder : Java.Lang.Object
		{
			internal int BuiltState;
			internal long BuiltPosition;
			internal float BuiltSpeed;
			internal long BuiltUpdateTime;
			internal long BuiltActions;
			internal int BuiltErrorCode;
			internal string BuiltErrorMessage;
			internal readonly List<CustomAction> BuiltCustomActions = new List<CustomAction>();

			public Builder SetState(int state, long position, float playbackSpeed)
				=> SetState(state, position, playbackSpeed, Android.OS.SystemClock.ElapsedRealtime());

			public Builder SetState(int state, long position, float playbackSpeed, long updateTime)
			{
				BuiltState = state;
				BuiltPosition = position;
				BuiltSpeed = playbackSpeed;
				BuiltUpdateTime = updateTime;
				return this;
			}

			public Builder SetActions(long actions)
			{
				BuiltActions = actions;
				return this;
			}

			public Builder SetErrorMessage(int errorCode, string errorMessage)
			{
				BuiltErrorCode = errorCode;
				BuiltErrorMessage = errorMessage;
				return this;
			}

			public Builder AddCustomAction(CustomAction customAction)
			{
				BuiltCustomActions.Add(customAction);
				return this;
			}

			public PlaybackStateCompat Build() => new PlaybackStateCompat(this);
		}

		public partial class CustomAction : Java.Lang.Object
		{
			CustomAction(string action, string name, int icon)
			{
				Action = action;
				Name = name;
				Icon = icon;
			}

			public string Action { get; }
			public string Name { get; }
			public int Icon { get; }

			public partial class Builder : Java.Lang.Object
			{
				readonly string _action;
				readonly string _name;
				readonly int _icon;

				public Builder(string action, string name, int icon)
				{
					_action = action;
					_name = name;
					_icon = icon;
				}

				public CustomAction Build() => new CustomAction(_action, _name, _icon);
			}
		}
	}
}
