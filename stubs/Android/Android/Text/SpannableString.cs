// Stand-in for Mono.Android's Android.Text.SpannableString: a fixed text whose spans are kept with their
// ranges (nothing is drawn here).
using System.Collections.Generic;

namespace Android.Text
{
	public partial class SpannableString : Java.Lang.Object, ISpanned
	{
		readonly string _text;
		readonly List<(Java.Lang.Object Span, int Start, int End)> _spans = new List<(Java.Lang.Object, int, int)>();

		public SpannableString(string text)
		{
			_text = text ?? string.Empty;
		}

		public int Length() => _text.Length;
		public char CharAt(int index) => _text[index];

		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			_spans.Add((what, start, end));
		}

		public override string ToString() => _text;
	}

	public enum SpanTypes
	{
		ExclusiveExclusive = 33,
	}
}
