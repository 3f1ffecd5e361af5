// Stand-in for Xamarin.AndroidX.Fragment's Fragment (the lifecycle steps around its view): the fragment manager
// calls these as it adds and removes the fragment; the support-v4 Fragment turns them into its lifecycle hooks.
namespace AndroidX.Fragment.App
{
	public partial class Fragment
	{
		internal virtual void DispatchCreate() { }

		internal virtual void DispatchActivityCreated() { }

		internal virtual void DispatchStop() { }

		internal virtual void DispatchDetach() { }
	}
}
