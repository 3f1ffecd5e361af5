// Stand-in for Xamarin.AndroidX.Fragment's AndroidX.Fragment.App.Fragment: a piece of an activity's UI
// whose view its fragment manager creates into a container and takes out again on removal.
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;

namespace AndroidX.Fragment.App
{
	public partial class Fragment : Java.Lang.Object
	{
		FragmentManager _childFragmentManager;

		public Fragment() { }
		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public FragmentManager FragmentManager { get; internal set; }

		/// <summary>The id of the container the fragment was added to.</summary>
		internal int ContainerId { get; set; }

		public FragmentActivity Activity => FragmentManager?.Activity;

		public Fragment ParentFragment => FragmentManager?.ParentFragment;

		public View View { get; internal set; }

		public bool IsRemoving { get; internal set; }

		public FragmentManager ChildFragmentManager => _childFragmentManager ??= new FragmentManager(Activity, this);

		internal FragmentManager ChildFragmentManagerIfMade => _childFragmentManager;

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

		public virtual Animation OnCreateAnimation(int transit, bool enter, int nextAnim) => null;

		public virtual void OnDestroyView() { }

		public virtual void OnDestroy() { }
	}
}
