// Stand-in for the Android Support Library's Android.Support.V4.App.FragmentManager: the fragments of an
// activity by tag; additions and removals take effect at once.
using System.Collections.Generic;
using System.Linq;

namespace Android.Support.V4.App
{
	public partial class FragmentManager : Java.Lang.Object
	{
		readonly List<Fragment> _fragments = new List<Fragment>();

		/// <summary>The fragment added last under this tag, or null.</summary>
		public Fragment FindFragmentByTag(string tag) => _fragments.LastOrDefault(fragment => fragment.Tag == tag);

		internal void Add(Fragment fragment, string tag)
		{
			fragment.Tag = tag;
			fragment.FragmentManager = this;
			_fragments.Add(fragment);
		}

		internal void Remove(Fragment fragment)
		{
			if (_fragments.Remove(fragment))
			{
				fragment.FragmentManager = null;
			}
		}
	}
}
