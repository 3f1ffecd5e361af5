// Stand-in for Xamarin.AndroidX.Fragment's AndroidX.Fragment.App.FragmentManager: the fragments of an
// activity (or of a parent fragment), by the container each was added to.
using System.Collections.Generic;
using System.Linq;
using Android.Views;

namespace AndroidX.Fragment.App
{
	public partial class FragmentManager : Java.Lang.Object
	{
		readonly List<Fragment> _fragments = new List<Fragment>();
		readonly List<Fragment> _waitingForParentView = new List<Fragment>();

		internal FragmentManager(FragmentActivity activity, Fragment parentFragment)
		{
			Activity = activity;
			ParentFragment = parentFragment;
		}

		internal FragmentActivity Activity { get; }

		internal Fragment ParentFragment { get; }

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		/// <summary>The fragments added, in the order they were added.</summary>
		public IList<Fragment> Fragments => _fragments.ToList();

		/// <summary>The fragment added last to the container with this id (or whose view has this id).</summary>
		public Fragment FindFragmentById(int id)
			=> _fragments.LastOrDefault(fragment => fragment.ContainerId == id)
			?? _fragments.LastOrDefault(fragment => fragment.View != null && fragment.View.Id == id);

		/// <summary>
		/// The container view: in the parent fragment's view, or in the activity's window; one that the
		/// layout names but nobody made yet is made now, a frame as fragment containers are.
		/// </summary>
		ViewGroup Container(int containerViewId)
		{
			var root = ParentFragment != null ? ParentFragment.View : Activity?.Window.DecorView;
			return (root?.FindViewTraversal(containerViewId) ?? root?.FindViewById<Android.Widget.FrameLayout>(containerViewId)) as ViewGroup;
		}

		internal void Add(int containerViewId, Fragment fragment)
		{
			fragment.FragmentManager = this;
			fragment.ContainerId = containerViewId;
			fragment.IsRemoving = false;
			_fragments.Add(fragment);
			fragment.DispatchCreate();

			// A child added while its parent makes its view gets its own view once the parent's is made.
			if (ParentFragment != null && ParentFragment.View == null)
			{
				_waitingForParentView.Add(fragment);
				return;
			}

			CreateView(fragment);
		}

		void CreateView(Fragment fragment)
		{
			var container = Container(fragment.ContainerId);
			fragment.View = fragment.OnCreateView(LayoutInflater.From(Activity), container, fragment.InitialSavedState);
			if (fragment.View != null)
			{
				container?.AddView(fragment.View);
			}
			fragment.DispatchActivityCreated();

			var children = fragment.ChildFragmentManagerIfMade;
			while (children?._waitingForParentView.Count > 0)
			{
				var child = children._waitingForParentView[0];
				children._waitingForParentView.RemoveAt(0);
				children.CreateView(child);
			}
		}

		internal void Remove(Fragment fragment)
		{
			if (!_fragments.Remove(fragment))
			{
				return;
			}

			_waitingForParentView.Remove(fragment);

			fragment.IsRemoving = true;
			fragment.DispatchStop();
			var childManager = fragment.ChildFragmentManagerIfMade;
			if (childManager != null)
			{
				foreach (var child in childManager._fragments.ToList())
				{
					childManager.Remove(child);
				}
			}

			if (fragment.View != null)
			{
				fragment.View.Parent?.RemoveView(fragment.View);
				fragment.OnDestroyView();
				fragment.View = null;
			}

			fragment.OnDestroy();
			fragment.DispatchDetach();
			fragment.FragmentManager = null;
		}

		internal void Replace(int containerViewId, Fragment fragment)
		{
			foreach (var added in _fragments.Where(f => f.ContainerId == containerViewId).ToList())
			{
				Remove(added);
			}

			Add(containerViewId, fragment);
		}
	}
}
