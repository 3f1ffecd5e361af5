// Stand-in for the Xamarin Android Support Library's Android.Support.V4.App.DialogFragment (the members Ralmetra.Mobile.Dialogs.Android's
// dialog service uses): closing the fragment's dialog, which takes the fragment from under its tag.
namespace Android.Support.V4.App
{
	public partial class DialogFragment
	{
		public virtual void Dismiss()
		{
			Dialog?.Dismiss();
			FragmentManager?.RemoveTagged(this);
		}
	}
}
