// Stand-in for Xamarin.AndroidX.Fragment's AndroidX.Fragment.App.FragmentManager (tags): the fragments shown under a tag
// (a dialog fragment's Show), found again by it.
using System.Collections.Generic;

namespace AndroidX.Fragment.App
{
	public partial class FragmentManager
	{
		readonly Dictionary<string, Fragment> _tagged = new Dictionary<string, Fragment>();

		internal void AddTagged(string tag, Fragment fragment)
		{
			if (tag != null)
			{
				_tagged[tag] = fragment;
			}
		}

		internal void RemoveTagged(Fragment fragment)
		{
			foreach (var tagged in new List<KeyValuePair<string, Fragment>>(_tagged))
			{
				if (tagged.Value == fragment)
				{
					_tagged.Remove(tagged.Key);
				}
			}
		}

		/// <summary>Fragment transactions here are carried out when committed, so none waits.</summary>
		public bool ExecutePendingTransactions() => false;

		/// <summary>The fragment last shown under the tag; null when none was.</summary>
		public Fragment FindFragmentByTag(string tag) => tag != null && _tagged.TryGetValue(tag, out var fragment) ? fragment : null;
	}
}
