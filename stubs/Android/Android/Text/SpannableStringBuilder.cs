// Stand-in for Mono.Android's Android.Text.SpannableStringBuilder: a text built by appending (spans are not kept:
// nothing is drawn here).
using System.Text;

namespace Android.Text
{
	public partial class SpannableStringBuilder : Java.Lang.Object, ISpanned
	{
		readonly StringBuilder _text = new StringBuilder();

		public SpannableStringBuilder Append(string text, int start, int end)
		{
			_text.Append(text, start, end - start);
			return this;
		}

		public SpannableStringBuilder Append(string text)
		{
			_text.Append(text);
			return this;
		}

		public char CharAt(int index) => _text[index];
		public int Length() => _text.Length;
		public override string ToString() => _text.ToString();
	}
}
