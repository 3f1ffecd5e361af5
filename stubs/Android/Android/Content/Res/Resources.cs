// Stand-in for Mono.Android's Android.Content.Res.Resources: the app's assets, the screen and
// configuration of a plain phone (portrait, day mode), and resource values by id: the system's
// own few (status and navigation bar sizes) and those the host registers for the app's ids
// (values/*.xml); an id with no value throws NotFoundException as Android does. GetIdentifier finds
// the system's names and the app's (the names of its Resource ids, as the host registers them), and
// GetResourceEntryName the name of an id.
using System.Collections.Generic;

namespace Android.Content.Res
{
	public partial class Resources : Java.Lang.Object
	{
		static readonly Dictionary<int, object> Values = new Dictionary<int, object>();
		static readonly Dictionary<(string Type, string Name, string Package), int> Identifiers = new Dictionary<(string, string, string), int>();
		static int _lastSystemId = 0x01050000;

		static Resources()
		{
			// the system's dimensions in pixels at the DisplayMetrics density (24dp and 48dp bars)
			RegisterSystem("dimen", "status_bar_height", 63);
			RegisterSystem("dimen", "navigation_bar_height", 126);
			RegisterSystem("dimen", "navigation_bar_height_landscape", 126);
			RegisterSystem("dimen", "navigation_bar_width", 126);
			RegisterSystem("bool", "config_showNavigationBar", true);
		}

		public Resources(Context context)
		{
		}

		public AssetManager Assets { get; } = new AssetManager();

		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

		public Configuration Configuration { get; } = new Configuration();

		static void RegisterSystem(string type, string name, object value)
		{
			var id = ++_lastSystemId;
			Identifiers[(type, name, "android")] = id;
			Values[id] = value;
		}

		/// <summary>The host names one of the app's resource ids, as aapt's table names it (type, name, the app's package).</summary>
		internal static void SetIdentifier(string type, string name, string package, int id)
		{
			lock (Values)
			{
				Identifiers[(type, name, package)] = id;
			}
		}

		/// <summary>The host sets the value of one of the app's resource ids (a bool, int, dimension in pixels, string...).</summary>
		internal static void SetValue(int id, object value)
		{
			lock (Values)
			{
				Values[id] = value;
			}
		}

		T Value<T>(int id)
		{
			lock (Values)
			{
				if (Values.TryGetValue(id, out var value) && value is T typed)
				{
					return typed;
				}
			}

			throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
		}

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			lock (Values)
			{
				return Identifiers.TryGetValue((defType, name, defPackage), out var id) ? id : 0;
			}
		}

		/// <summary>The name of a resource id, without its type and package, as aapt's table names it.</summary>
		public string GetResourceEntryName(int resid)
		{
			lock (Values)
			{
				foreach (var identifier in Identifiers)
				{
					if (identifier.Value == resid)
						return identifier.Key.Name;
				}
			}

			throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
		}

		public bool GetBoolean(int id) => Value<bool>(id);
		public int GetInteger(int id) => Value<int>(id);
		public int GetDimensionPixelSize(int id) => Value<int>(id);
		public int GetDimensionPixelOffset(int id) => Value<int>(id);
		public float GetDimension(int id) => Value<int>(id);
		public string GetString(int id) => Value<string>(id);
		public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Value<Android.Graphics.Drawables.Drawable>(id);
		public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => Value<Android.Graphics.Drawables.Drawable>(id);
		public int GetColor(int id) => Value<int>(id);
		public int GetColor(int id, Theme theme) => Value<int>(id);

		public partial class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException() { }
			public NotFoundException(string name) : base(name) { }
		}

		public sealed partial class Theme : Java.Lang.Object
		{
		}
	}
}
