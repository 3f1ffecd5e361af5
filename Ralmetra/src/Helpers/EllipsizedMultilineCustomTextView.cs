using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Ralmetra.Helpers
{
    public class EllipsizedMultilineCustomTextView : CustomTextView
    {
        public const int AllAvailable = -1;
        int _maxLines = 0;

        public EllipsizedMultilineCustomTextView(Context context): this(context, null)
        {
        }

        public EllipsizedMultilineCustomTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EllipsizedMultilineCustomTextView(IntPtr a, global::Android.Runtime.JniHandleOwnership b) : base(a, b)
        {
        }

        public override void SetMaxLines(int maxlines)
        {
            base.SetMaxLines(maxlines);
            _maxLines = maxlines;
        }

        public string SetText(string text, int avail = AllAvailable)
        {
            // Null or empty leaves the shown text unchanged.
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }

            Ellipsize = null;
            Text = text;
            if (avail == AllAvailable)
            {
                return text;
            }

            // http://stackoverflow.com/questions/21821069/is-there-a-way-to-know-that-ellipsis-has-been-shown-at-the-end-of-textview
            var layout = Layout;
            if (layout == null)
            {
                // Layout is null before the view is measured, so line breaks come from the current
                // width minus compound padding.
                var avaW = Width - CompoundPaddingLeft - CompoundPaddingRight;
                if (avaW <= 0)
                {
                    // Not laid out yet, so the requested line width stands in for the view width.
                    avaW = avail;
                }
                layout = new StaticLayout(text, 0, text.Length, Paint, avaW, global::Android.Text.Layout.Alignment.AlignNormal, 1, 0, false);
            }

            // Start of the last allowed line. Text before it stays whole, and everything from here
            // on is squeezed into that one line. Without a positive max-lines count every line is allowed.
            var lineEndIndex = layout.GetLineStart((_maxLines > 0 ? Math.Min(_maxLines, layout.LineCount) : layout.LineCount) - 1);

            var line = TextUtils.Ellipsize(text.Substring(lineEndIndex), Paint, avail, TextUtils.TruncateAt.End);

            var ssb = new SpannableStringBuilder();
            ssb.Append(text, 0, lineEndIndex);
            if (!String.IsNullOrEmpty(line))
            {
                ssb.Append(line);
            }
            SetText(ssb, TextView.BufferType.Spannable);
            // Callers get the original text, not the shortened one.
            return text;
        }
    }
}
