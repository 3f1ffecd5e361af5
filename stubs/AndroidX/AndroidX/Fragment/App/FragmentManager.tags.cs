// Stand-in for Xamarin.AndroidX.Fragment's AndroidX.Fragment.App.FragmentManager (tags): the fragments shown under a tag
// (a dialog fragment's Show, which puts the fragment in this manager), found again by it until taken out.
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
			fragment.FragmentManager ??= this;
		}

		/// <summary>Takes a fragment shown under a tag out again (a dismissed dialog fragment).</summary>
		internal void RemoveTagged(Fragment fragment)
		{
			foreach (var entry in new List<KeyValuePair<string, Fragment>>(_tagged))
			{
				if (entry.Value == fragment)
				{
					_tagged.Remove(entry.Key);
				}
			}
		}

		/// <summary>The fragment last shown under the tag; null when none was.</summary>
		public Fragment FindFragmentByTag(string tag) => tag != null && _tagged.TryGetValue(tag, out var fragment) ? fragment : null;
	}
}
