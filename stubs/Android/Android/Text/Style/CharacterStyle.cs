// Stand-in for Mono.Android's Android.Text.Style.CharacterStyle: the base of text spans (the Android head
// imports the namespace; no span is made there).
namespace Android.Text.Style
{
	public abstract partial class CharacterStyle : Java.Lang.Object
	{
	}
}
