// Stand-in for Google Analytics for Android's HitBuilders (EventBuilder, ScreenViewBuilder; not served): build a
// hit's parameters.
using System.Collections.Generic;
using System.Globalization;

namespace Android.Gms.Analytics.HitBuilders
{
	public class EventBuilder : Java.Lang.Object
	{
		readonly Dictionary<string, string> _hit = new Dictionary<string, string> { ["&t"] = "event" };

		public EventBuilder SetCategory(string category)
		{
			_hit["&ec"] = category;
			return this;
		}

		public EventBuilder SetAction(string action)
		{
			_hit["&ea"] = action;
			return this;
		}

		public EventBuilder SetLabel(string label)
		{
			_hit["&el"] = label;
			return this;
		}

		public EventBuilder SetValue(long value)
		{
			_hit["&ev"] = value.ToString(CultureInfo.InvariantCulture);
			return this;
		}

		public IDictionary<string, string> Build() => new Dictionary<string, string>(_hit);
	}

	public class ScreenViewBuilder : Java.Lang.Object
	{
		public IDictionary<string, string> Build() => new Dictionary<string, string> { ["&t"] = "screenview" };
	}
}
