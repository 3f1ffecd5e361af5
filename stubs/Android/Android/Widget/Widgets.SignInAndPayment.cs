// Stand-in for Mono.Android members the older app's sign-in and payment screens call: a text view's length and
// maximum width, focus from a touch, a spinner's selection with its animation flag (nothing animates), a toast
// from a string resource, a web view's saved state (its address), an intent's data as text, a resource string array,
// the configuration's locale, an activity started for a result by its class, a bitmap drawable's tile modes, an array adapter's drop-down rows, the app-details settings action, window features, finishing a task.
namespace Android.Widget
{
	public partial class TextView
	{
		public int Length() => Text?.Length ?? 0;

		public int MaxWidth { get; private set; } = int.MaxValue;

		public void SetMaxWidth(int maxPixels) => MaxWidth = maxPixels;
	}

	public abstract partial class AbsSpinner
	{
		public void SetSelection(int position, bool animate) => SetSelection(position);
	}

	public partial class Toast
	{
		public static Toast MakeText(Android.Content.Context context, int resId, ToastLength duration) =>
			MakeText(context, context.Resources.GetString(resId), duration);
	}
}

namespace Android.Views
{
	public partial class View
	{
		public bool RequestFocusFromTouch() => RequestFocus();
	}
}

namespace Android.Webkit
{
	public partial class WebView
	{
		const string SavedUrlKey = "webview.url";

		public WebBackForwardList SaveState(Android.OS.Bundle outState)
		{
			outState.PutString(SavedUrlKey, Url);
			return null;
		}

		public WebBackForwardList RestoreState(Android.OS.Bundle inState)
		{
			var url = inState.GetString(SavedUrlKey);
			if (url != null)
				LoadUrl(url);
			return null;
		}
	}

	public partial class WebBackForwardList : Java.Lang.Object
	{
	}
}

namespace Android.Content
{
	public partial class Intent
	{
		public string DataString => Data?.ToString();
	}
}

namespace Android.Content.Res
{
	public partial class Resources
	{
		public string[] GetStringArray(int id) => Value<string[]>(id);
	}

	public partial class Configuration
	{
		public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
	}
}

namespace Android.App
{
	public partial class Activity
	{
		public void StartActivityForResult(System.Type activityType, int requestCode) =>
			StartActivityForResult(new Android.Content.Intent(this, activityType), requestCode);
	}
}

namespace Android.Graphics.Drawables
{
	public partial class BitmapDrawable
	{
		public void SetTileModeXY(Android.Graphics.Shader.TileMode xmode, Android.Graphics.Shader.TileMode ymode)
		{
			TileModeX = xmode;
			TileModeY = ymode;
			InvalidateSelf();
		}
	}
}

namespace Android.Widget
{
	public partial class ArrayAdapter
	{
		int _dropDownResource;

		public void SetDropDownViewResource(int resource) => _dropDownResource = resource;

		public override Android.Views.View GetDropDownView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent) =>
			ArrayAdapterRows.Row(Context, _dropDownResource != 0 ? _dropDownResource : _resource, convertView, parent, _objects[position]);
	}
}

namespace Android.Provider
{
	public sealed partial class Settings
	{
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
	}
}

namespace Android.Views
{
	public enum WindowFeatures
	{
		NoTitle = 1,
	}
}

namespace Android.App
{
	public partial class Activity
	{
		/// <summary>The window's features asked for before its content is set (nothing is drawn here).</summary>
		public System.Collections.Generic.List<Android.Views.WindowFeatures> RequestedWindowFeatures { get; } = new System.Collections.Generic.List<Android.Views.WindowFeatures>();

		public bool RequestWindowFeature(Android.Views.WindowFeatures featureId)
		{
			RequestedWindowFeatures.Add(featureId);
			return true;
		}

		/// <summary>Finishes this activity (the activities below it in its task are the host's to close).</summary>
		public void FinishAffinity() => Finish();
	}
}
