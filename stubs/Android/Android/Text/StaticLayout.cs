// Stand-in for Mono.Android's Android.Text.StaticLayout: breaks the text into lines at word
// boundaries so each fits the width (as measured by the paint), and gives the lines' height.
using System;
using System.Collections.Generic;

namespace Android.Text
{
	public partial class StaticLayout : Layout
	{
		readonly List<string> _lines = new List<string>();

		public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
			: base(source, paint, width, align, spacingmult, spacingadd)
		{
			foreach (var paragraph in Text.Split('\n'))
				BreakParagraph(paragraph);
		}

		void BreakParagraph(string paragraph)
		{
			var line = string.Empty;
			foreach (var word in paragraph.Split(' '))
			{
				var candidate = line.Length == 0 ? word : line + " " + word;
				if (line.Length > 0 && Paint.MeasureText(candidate) > Width)
				{
					_lines.Add(line);
					line = word;
				}
				else
					line = candidate;
			}
			_lines.Add(line);
		}

		public override int LineCount => _lines.Count;

		public override string GetLineText(int line) => _lines[line];

		/// <summary>Line height times the spacing multiplier plus the added spacing, per line
		/// (the last line takes no added spacing, as Android's).</summary>
		public override int Height
		{
			get
			{
				var fontHeight = Paint.Descent() - Paint.Ascent();
				var lineHeight = fontHeight * SpacingMultiplier + SpacingAdd;
				return (int)Math.Ceiling(lineHeight * _lines.Count - SpacingAdd);
			}
		}
	}
}
