// Stand-in for Xamarin.AndroidX.Fragment's Fragment.SavedState and the members around it: the state a fragment
// manager saves of a fragment (the bundle its OnSaveInstanceState fills), handed to a new instance through
// SetInitialSavedState and given to its create hooks; PutFragment/GetFragment name an added fragment in a bundle;
// the options-menu visibility a pager sets.
using System;
using System.Linq;
using Android.OS;

namespace AndroidX.Fragment.App
{
	public partial class Fragment
	{
		/// <summary>The name a fragment manager knows this fragment by in a bundle.</summary>
		internal string Who { get; } = Guid.NewGuid().ToString("N");

		/// <summary>The state given back by SetInitialSavedState (null for a new fragment).</summary>
		internal Bundle InitialSavedState { get; private set; }

		public bool IsMenuVisible { get; private set; } = true;

		public virtual void SetMenuVisibility(bool menuVisible) => IsMenuVisible = menuVisible;

		public void SetInitialSavedState(SavedState state)
		{
			if (FragmentManager != null)
				throw new Java.Lang.IllegalStateException("Fragment already added");
			InitialSavedState = state?.State;
		}

		internal virtual void DispatchSaveInstanceState(Bundle outState) { }

		public class SavedState : Java.Lang.Object, IParcelable
		{
			internal SavedState(Bundle state) { State = state; }

			internal Bundle State { get; }
		}
	}

	public partial class FragmentManager
	{
		public Fragment.SavedState SaveFragmentInstanceState(Fragment fragment)
		{
			if (!_fragments.Contains(fragment))
				throw new Java.Lang.IllegalStateException("Fragment " + fragment + " is not currently in the FragmentManager");
			var state = new Bundle();
			fragment.DispatchSaveInstanceState(state);
			return state.IsEmpty ? null : new Fragment.SavedState(state);
		}

		public void PutFragment(Bundle bundle, string key, Fragment fragment)
		{
			if (!_fragments.Contains(fragment))
				throw new Java.Lang.IllegalStateException("Fragment " + fragment + " is not currently in the FragmentManager");
			bundle.PutString(key, fragment.Who);
		}

		public Fragment GetFragment(Bundle bundle, string key)
		{
			var who = bundle.GetString(key);
			return who == null ? null : _fragments.FirstOrDefault(fragment => fragment.Who == who);
		}
	}
}
