/*
 * Wraps a non-null Android bitmap as a cover image, and throws when given null.
 */
using Android.Graphics;
using Ralmetra.Sharing;
using System;

namespace Ralmetra.Droid.Sharing
{
    public class DroidCoverImage : ICoverImage<Bitmap>
    {
        public DroidCoverImage(Bitmap image)
        {
            Image = image ?? throw new ArgumentNullException(nameof(image));
        }

        public Bitmap Image { get; }
    }
}
