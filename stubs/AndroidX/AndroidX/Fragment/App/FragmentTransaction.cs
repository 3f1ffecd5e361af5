// Stand-in for Xamarin.AndroidX.Fragment's AndroidX.Fragment.App.FragmentTransaction: adds, replaces and
// removes fragments when committed (at once; there is no main looper to post to). Transitions and
// animations are kept, not played.
using System;
using System.Collections.Generic;

namespace AndroidX.Fragment.App
{
	public partial class FragmentTransaction : Java.Lang.Object
	{
		public const int TransitFragmentFade = 4099;

		readonly FragmentManager _manager;
		readonly List<Action> _operations = new List<Action>();

		internal FragmentTransaction(FragmentManager manager)
		{
			_manager = manager;
		}

		public int Transition { get; private set; }

		public FragmentTransaction Add(int containerViewId, Fragment fragment)
		{
			_operations.Add(() => _manager.Add(containerViewId, fragment));
			return this;
		}

		public FragmentTransaction Replace(int containerViewId, Fragment fragment)
		{
			_operations.Add(() => _manager.Replace(containerViewId, fragment));
			return this;
		}

		public FragmentTransaction Remove(Fragment fragment)
		{
			_operations.Add(() => _manager.Remove(fragment));
			return this;
		}

		public FragmentTransaction SetTransition(int transit)
		{
			Transition = transit;
			return this;
		}

		public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

		public int Commit()
		{
			foreach (var operation in _operations)
			{
				operation();
			}

			_operations.Clear();
			return 0;
		}

		public int CommitAllowingStateLoss() => Commit();
	}
}
