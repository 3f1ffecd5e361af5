// Stand-in for Mono.Android's Android.Text.InputFilterLengthFilter: keeps a text field's text at most max characters
// long, cutting what is put in to what still fits.
namespace Android.Text
{
	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		readonly int _max;

		public InputFilterLengthFilter(int max) { _max = max; }

		public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			var keep = _max - ((dest?.Length() ?? 0) - (dend - dstart));
			if (keep <= 0)
				return new Java.Lang.String(string.Empty);
			if (keep >= end - start)
				return null;
			var text = new System.Text.StringBuilder();
			for (var i = start; i < start + keep; i++)
				text.Append(source.CharAt(i));
			return new Java.Lang.String(text.ToString());
		}
	}
}
