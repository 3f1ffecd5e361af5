// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.Request.IFutureTarget: a load whose result Get waits for.
namespace Bumptech.Glide.Request
{
	public interface IFutureTarget : Android.Runtime.IJavaObject
	{
		Java.Lang.Object Get();
	}
}
