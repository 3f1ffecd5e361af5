// Stand-in for Mono.Android's Android.Text.ISpanned: text with markup spans.
namespace Android.Text
{
	public partial interface ISpanned : Java.Lang.ICharSequence
	{
	}
}
