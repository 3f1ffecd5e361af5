// Stand-in for Mono.Android's Android.Content.IntentFilter: the actions and data schemes a receiver
// takes; Matches tells whether an intent passes (action listed; its data's scheme listed, or no data
// when the filter lists no scheme).
using System.Collections.Generic;

namespace Android.Content
{
	public partial class IntentFilter : Java.Lang.Object
	{
		readonly List<string> _actions = new List<string>();
		readonly List<string> _schemes = new List<string>();

		public IntentFilter() { }
		public IntentFilter(string action) { AddAction(action); }

		public int Priority { get; set; }

		public void AddAction(string action) => _actions.Add(action);
		public void AddDataScheme(string scheme) => _schemes.Add(scheme);

		public int CountActions() => _actions.Count;
		public string GetAction(int index) => _actions[index];
		public bool HasAction(string action) => _actions.Contains(action);

		internal bool Matches(Intent intent)
		{
			if (intent?.Action == null || !_actions.Contains(intent.Action))
			{
				return false;
			}

			// As Android's: a filter without schemes takes only intents without data.
			return _schemes.Count == 0 ? intent.Data == null : intent.Data != null && _schemes.Contains(intent.Data.Scheme);
		}
	}
}
