// Stand-in for Mono.Android's Android.Provider.Settings: the system settings of a plain device
// (animations on at scale 1, screen timeout 30 s, no notch mode); a name it does not hold reads
// as the caller's default, or throws SettingNotFoundException where Android's does.
using System.Collections.Generic;
using Android.Content;

namespace Android.Provider
{
	public sealed partial class Settings : Java.Lang.Object
	{
		static readonly Dictionary<string, string> Values = new Dictionary<string, string>
		{
			[Global.AnimatorDurationScale] = "1.0",
			[Global.TransitionAnimationScale] = "1.0",
			[Global.WindowAnimationScale] = "1.0",
			[System.ScreenOffTimeout] = "30000",
			[Secure.AndroidId] = "a1b2c3d4e5f60718",
		};

		static string Read(string name)
		{
			lock (Values)
			{
				return Values.TryGetValue(name, out var value) ? value : null;
			}
		}

		/// <summary>The host changes a setting (e.g. the animation scale) as a user would.</summary>
		internal static void Put(string name, string value)
		{
			lock (Values)
			{
				Values[name] = value;
			}
		}

		static float ReadFloat(string name, float def) => float.TryParse(Read(name), global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : def;
		static int ReadInt(string name, int def) => int.TryParse(Read(name), out var value) ? value : def;

		static int ReadInt(string name) => int.TryParse(Read(name), out var value) ? value : throw new SettingNotFoundException(name);

		public sealed partial class Global : Java.Lang.Object
		{
			public const string AnimatorDurationScale = "animator_duration_scale";
			public const string TransitionAnimationScale = "transition_animation_scale";
			public const string WindowAnimationScale = "window_animation_scale";

			public static float GetFloat(ContentResolver cr, string name, float def) => ReadFloat(name, def);
			public static int GetInt(ContentResolver cr, string name, int def) => ReadInt(name, def);
			public static string GetString(ContentResolver resolver, string name) => Read(name);
		}

		public sealed partial class Secure : Java.Lang.Object
		{
			public const string AndroidId = "android_id";

			public static int GetInt(ContentResolver cr, string name, int def) => ReadInt(name, def);
			public static int GetInt(ContentResolver cr, string name) => ReadInt(name);
			public static string GetString(ContentResolver resolver, string name) => Read(name);
		}

		public sealed partial class System : Java.Lang.Object
		{
			public const string ScreenOffTimeout = "screen_off_timeout";

			public static int GetInt(ContentResolver cr, string name, int def) => ReadInt(name, def);
			public static int GetInt(ContentResolver cr, string name) => ReadInt(name);
			public static string GetString(ContentResolver resolver, string name) => Read(name);
		}

		public partial class SettingNotFoundException : Android.Util.AndroidException
		{
			public SettingNotFoundException(string msg) : base(msg) { }
		}
	}
}
