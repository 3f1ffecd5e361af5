// Stand-in for Mono.Android's Android.Text.IInputFilter: a filter of what is put into a text field;
// null keeps it as it is, anything else takes its place.
namespace Android.Text
{
	public interface IInputFilter
	{
		Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
	}
}
