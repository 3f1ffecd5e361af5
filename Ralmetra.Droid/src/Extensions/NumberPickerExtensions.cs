/*
 * Customises an Android NumberPicker. One method fills the displayed values from a formatter
 * applied to 0..MaxValue. The others apply a typeface or a text colour both to the visible
 * EditText child and to the private Paint the picker uses to draw its selector wheel; that Paint
 * is reached through Java reflection on a declared field. The typeface and colour paths invalidate
 * the picker so the wheel redraws. On Android 10 (Q) and later, the colour goes through the public
 * SetTextColor instead of reflection.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using global::Android.Graphics;
    using global::Android.OS;
    using global::Android.Widget;
    using Optional;
    using Ralmetra.Core.Utils.Client.Extensions;

    #endregion

    public static class NumberPickerExtensions
    {
        #region Fields

        /// <summary>
        /// Name of the private Paint field on the platform NumberPicker class, read by reflection
        /// in both the typeface and colour methods.
        /// </summary>
        private const string SelectorWheelPaintFieldName = "mSelectorWheelPaint";

        #endregion

        public static void SetDisplayedValues(this NumberPicker numberPicker, Func<int, string> format)
        {
            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            // One string per value from 0 to MaxValue, and the index passed to the formatter is
            // the value itself. For example, MaxValue 3 calls format(0) through format(3) and
            // produces four strings.
            var formatted = new string[numberPicker.MaxValue + 1];
            for (var i = 0; i < numberPicker.MaxValue + 1; i++)
            {
                formatted[i] = format(i);
            }

            numberPicker.SetDisplayedValues(formatted);
        }

        #region Methods

        public static void SetTypeface(this NumberPicker numberPicker, Typeface typeface)
        {
            if (typeface == null)
            {
                throw new ArgumentNullException(nameof(typeface));
            }

            // Only EditText children are handled. The field lookup repeats for each one.
            for (var i = 0; i < numberPicker.ChildCount; i++)
            {
                if (!(numberPicker.GetChildAt(i) is EditText item))
                {
                    continue;
                }
                
                try
                {
                    var selectorWheelPaintField = numberPicker.Class.GetDeclaredField(SelectorWheelPaintFieldName);
                    selectorWheelPaintField.Accessible = true;
                    // The EditText gets the typeface in bold. The wheel paint then copies
                    // item.Typeface, the resulting styled face, so scrolled values match the input
                    // text.
                    item.SetTypeface(typeface, TypefaceStyle.Bold);
                    ((Paint) selectorWheelPaintField.Get(numberPicker)).SetTypeface(item.Typeface);
                }
                catch (Exception e)
                {
                    // A reflection failure, such as a missing or inaccessible field, is logged and
                    // the loop goes on. By then the EditText may already have the new typeface.
                    numberPicker.LogError($"Error during setting typeface. Exception: {e}");
                }
            }

            // Redraws so the wheel uses the updated paint.
            numberPicker.Invalidate();
        }

        public static void UpdateTextColor(this NumberPicker picker, Color color)
        {
            if (picker == null)
            {
                throw new ArgumentNullException(nameof(picker));
            }

            // Below API 29 the colour is applied through reflection. From Q on, the picker's own
            // setter is used.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                var childCount = picker.ChildCount;
                for (var i = 0; i < childCount; i++)
                {
                    var child = picker.GetChildAt(i);

                    // An exact type match, so subclasses of EditText are skipped, unlike the `is`
                    // test in SetTypeface.
                    if (child == null || child.GetType() != typeof(EditText))
                    {
                        continue;
                    }

                    // Update text of NumberPicker that is not displayed, but still exists
                    var field = picker.Class.GetDeclaredField(SelectorWheelPaintFieldName);
                    // Makes the private field readable. Without this, Get throws, and this method
                    // has no catch.
                    field.Accessible = true;

                    (field.Get(picker) as Paint).SomeNotNull().MatchSome(paint =>
                    {
                        // Update text of EditText that is displayed on NumberPicker
                        var editText = (EditText) child;
                        editText.SetTextColor(color);

                        // The paint also takes the EditText's typeface, so the wheel font stays in
                        // line. If the field holds no Paint, nothing changes for this child,
                        // including the EditText colour.
                        paint.Color = color;
                        paint.SetTypeface(editText.Typeface);

                        // Notify view to invalidate redraw and display changed text color.
                        picker.Invalidate();
                    });
                }
            }
            else
            {
                // Covers both the EditText and the wheel on these versions, with no reflection.
                picker.SetTextColor(color);
            }

        }

        #endregion
    }
}
