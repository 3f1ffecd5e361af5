// Stand-in for Mono.Android's Android.App.Activity (continued): the activity's layout inflater.
namespace Android.App
{
	public partial class Activity
	{
		public Android.Views.LayoutInflater LayoutInflater => Android.Views.LayoutInflater.From(this);
	}
}
