// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.Request.Transition.ITransition: how a loaded image
// comes in (none here: it is set at once).
namespace Bumptech.Glide.Request.Transition
{
	public interface ITransition : Android.Runtime.IJavaObject
	{
	}
}
