// Stand-in for Mono.Android's Android.Text.IEditable: an editable text.
namespace Android.Text
{
	public partial interface IEditable : Java.Lang.ICharSequence
	{
	}
}
