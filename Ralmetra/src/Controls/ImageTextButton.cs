/*
 * An ImageButton that draws a white text label over its image, with the text, size and direction
 * taken from XML. Init reads the attributes and builds the paint. OnDraw places the label's
 * baseline at 70% of the height and, depending on direction, ends it left of or starts it at the
 * horizontal center. Invalidate rebuilds the paint each time, so label changes apply on the next
 * draw.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Graphics;
using Paint = global::Android.Graphics.Paint;

namespace Ralmetra.Controls
{
    public class ImageTextButton : global::Android.Widget.ImageButton
    {
        private TypedArray _attr;
        /// <summary>
        /// _defaultText is used when the text attribute is absent.
        /// </summary>
        private string _text, _defaultText = "30";
        protected Paint _textPaint;
        private float _textSize;
        private int _direction = 1;

        protected ImageTextButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ImageTextButton(Context context) : base(context)
        {
            Init(context, null);
        }

        public ImageTextButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs);
        }

        public ImageTextButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(context, attrs);
        }

        public ImageTextButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(context, attrs);
        }

        private void Init(Context context, IAttributeSet attributeSet)
        {
            _attr = GetTypedArray(context, attributeSet, Resource.Styleable.ImageTextButton);
            _text = _attr.GetString(Resource.Styleable.ImageTextButton_text);
            float defaultRadiusSize = Resources.GetDimension(Resource.Dimension.apb_default_text_size);
            _textSize = _attr.GetDimension(Resource.Styleable.ImageTextButton_textSize, defaultRadiusSize);

            if (_text == null)
            {
                _text = _defaultText;
            }
            // The attribute default of 0 replaces the field's initial value of 1 for every
            // constructor that calls Init.
            _direction = _attr.GetInt(Resource.Styleable.ImageTextButton_direction, 0);
            InitPaints();
        }

        private void InitPaints()
        {
            // Each call builds a fresh paint from _textSize, so changes made directly to
            // _textPaint last only until the next Invalidate.
            _textPaint = new TextPaint();
            _textPaint.Color = global::Android.Graphics.Color.White;
            _textPaint.TextSize = _textSize;
            _textPaint.AntiAlias = true;
        }

        protected TypedArray GetTypedArray(Context context, IAttributeSet attributeSet, int[] attr)
        {
            return context.ObtainStyledAttributes(attributeSet, attr, 0, 0);
        }

        public void SetImageText(string text)
        {
            _text = text;
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The absolute value of descent plus ascent serves as the label's height when fitting
            // it inside the view.
            float ascent = Math.Abs(_textPaint.Descent() + _textPaint.Ascent());

            float textWidth = _textPaint.MeasureText(_text);
            float offsetX;
            float offsetY = Height * 0.7f;
            // Example: height 100 puts the baseline at 70. If that height value is 40, then 70 +
            // 40 > 100, so the baseline moves to 100 - 40 - 10 = 50.
            if (offsetY + ascent > Height)
            {
                offsetY = Height - ascent - 10;
            }
            // Direction 0 ends the text 4 pixels left of the center, and any other value starts it
            // at the center. Width / 2 is integer division, so an odd width rounds the center
            // down.
            if (_direction == 0)
            {
                offsetX = Width / 2 - textWidth - 4;
            }
            else
            {
                offsetX = Width / 2;
            }
            // The image is drawn first, so the label shows over it.
            base.OnDraw(canvas);

            canvas.DrawText(_text, offsetX, offsetY, _textPaint);
        }

        public override void Invalidate()
        {
            InitPaints();
            base.Invalidate();
        }
    }
}
