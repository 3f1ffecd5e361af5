/*
 * An ImageView whose height can follow its width by a ratio read from XML. When a ratio is set,
 * both measuring and framing make the height equal to width × AspectRatio. With the Matrix scale
 * type, SetFrame also rescales the drawable to fill the view's width. With no ratio, measuring
 * falls back to ImageView and only the matrix scaling applies.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Ralmetra.Controls
{
    public class AspectRatioImageView : ImageView
    {
        private Context _context;

        public AspectRatioImageView(Context context) : base(context)
        {
            Initialize(context);
        }

        public AspectRatioImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public AspectRatioImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs);
        }

        protected AspectRatioImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Height-to-width ratio. It is null when the aspectRatio attribute is absent, and also on
        /// the JNI constructor path, which never calls Initialize.
        /// </summary>
        public float? AspectRatio { get; private set; }

        protected void Initialize(Context context, IAttributeSet attributes = null)
        {
            _context = context;
            ReadCustomAttributes(attributes);
        }

        private void ReadCustomAttributes(IAttributeSet attrs = null)
        {
            var attrArray = _context.ObtainStyledAttributes(attrs, Resource.Styleable.AspectRatioImageView);
            var aspectRatio = attrArray.GetFloat(Resource.Styleable.AspectRatioImageView_aspectRatio, -1);
            // -1 marks the attribute as unset, so an explicit value of -1 in XML also leaves
            // AspectRatio null.
            if (aspectRatio != -1)
            {
                AspectRatio = aspectRatio;
            }
            attrArray.Recycle();
        }

        protected override bool SetFrame(int l, int t, int r, int b)
        {
            if (GetScaleType() == ScaleType.Matrix && Drawable != null)
            {
                var matrix = ImageMatrix;
                // The horizontal scale maps the drawable's intrinsic width onto the frame width.
                // The vertical scale starts equal to it so the proportions hold.
                var scaleHorizontal = (r - l) / (float)Drawable.IntrinsicWidth;
                var scaleVertical = scaleHorizontal;
                var imageRatio = Drawable.IntrinsicHeight / (float)Drawable.IntrinsicWidth;
                if (AspectRatio != null)
                {
                    // Example: a 100×300 drawable (ratio 3) with AspectRatio 1. Since 3 > 1,
                    // scaleVertical becomes 1/3, while scaleHorizontal stays at frame width / 100.
                    if (imageRatio > AspectRatio)
                    {
                        scaleVertical = AspectRatio.Value / imageRatio;
                    }
                }
                // The 0,0 pivot keeps the image anchored at the top-left. SetScale replaces any
                // earlier transform held by the matrix.
                matrix.SetScale(scaleHorizontal, scaleVertical, 0, 0);
                ImageMatrix = matrix;
            }

            if (AspectRatio != null)
            {
                // Forces the frame's bottom to match the ratio even if the parent gave another
                // height. For example, width 300 with ratio 0.5 gives b = t + 150.
                b = t + (int)((r - l) * AspectRatio.Value);
            }

            return base.SetFrame(l, t, r, b);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            if (AspectRatio != null)
            {
                // The width spec's size is used whatever its mode, and the height spec is ignored.
                var width = MeasureSpec.GetSize(widthMeasureSpec);
                var height = (int)(width * AspectRatio.Value);
                SetMeasuredDimension(width, height);
            }
            else
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }
        }
    }
}
