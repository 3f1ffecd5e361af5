// Stand-in for Mono.Android's Android.Text.ITextWatcher: told before, on and after a text changes.
namespace Android.Text
{
	public partial interface ITextWatcher : Android.Runtime.IJavaObject
	{
		void AfterTextChanged(IEditable s);
		void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
		void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
	}
}
