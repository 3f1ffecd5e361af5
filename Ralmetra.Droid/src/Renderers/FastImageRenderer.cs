/*
 * Binds the generic fast-image renderer to FastImage and adds only two constructors: one taking an
 * Android context, and the protected one taking a Java reference and handle ownership, which
 * Xamarin.Android uses to rebuild a managed peer.
 */
using Android.Content;
using Android.Runtime;
using Ralmetra.Controls;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class FastImageRenderer : BaseFastImageRenderer<FastImage>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">Android context.</param>
        public FastImageRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="javaReference">Java reference.</param>
        /// <param name="transfer">Transfer.</param>
        protected FastImageRenderer(nint javaReference, JniHandleOwnership transfer)
        : base(javaReference, transfer)
        {
        }
    }
}
