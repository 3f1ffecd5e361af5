// Stand-in for Xamarin.AndroidX.Fragment's AndroidX.Fragment.App.FragmentTransaction (a fragment added under
// a tag, detached and attached again): a detached fragment leaves its container and is found under its tag;
// attached, it is added to the same container again.
namespace AndroidX.Fragment.App
{
	public partial class FragmentTransaction
	{
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
		{
			_operations.Add(() =>
			{
				_manager.Add(containerViewId, fragment);
				_manager.AddTagged(tag, fragment);
			});
			return this;
		}

		public FragmentTransaction Detach(Fragment fragment)
		{
			_operations.Add(() => _manager.Detach(fragment));
			return this;
		}

		public FragmentTransaction Attach(Fragment fragment)
		{
			_operations.Add(() => _manager.Attach(fragment));
			return this;
		}
	}

	public partial class FragmentManager
	{
		internal void Detach(Fragment fragment)
		{
			var containerViewId = fragment.ContainerId;
			Remove(fragment);
			fragment.ContainerId = containerViewId;
		}

		internal void Attach(Fragment fragment)
		{
			if (!_fragments.Contains(fragment))
			{
				Add(fragment.ContainerId, fragment);
			}
		}
	}
}
