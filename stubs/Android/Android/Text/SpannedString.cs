// Stand-in for Mono.Android's Android.Text.SpannedString: a text whose markup was read (the spans
// are not kept: nothing is drawn here).
namespace Android.Text
{
	public partial class SpannedString : Java.Lang.Object, ISpanned
	{
		readonly string _text;

		public SpannedString(string source) { _text = source ?? string.Empty; }

		public char CharAt(int index) => _text[index];
		public int Length() => _text.Length;
		public override string ToString() => _text;
	}
}
