/*
 * Adds tinting on top of the generic fast-image renderer through a TintedFastImageImpl helper
 * created by the context constructor. The tint is reapplied after an element change, after a
 * change to IsTintEnabled or TintColor, and after every base image update, so a newly loaded image
 * gets the current tint. Once disposed, the helper is released and both UpdateImage and UpdateTint
 * do nothing.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Java.Util;
using Ralmetra.Controls;
using Optional;
using Color=Xamarin.Forms.Color;
using Ralmetra.Droid.Extensions;

namespace Ralmetra.Droid.Renderers
{
    public class FastTintedImageRenderer : BaseFastImageRenderer<TintedFastImage>
    {
        private bool _isDisposed;
        private Option<TintedFastImageImpl> _tintedImageImpl;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">Android context.</param>
        public FastTintedImageRenderer(Context context)
            : base(context)
        {
            _tintedImageImpl = new TintedFastImageImpl(this).Some<TintedFastImageImpl>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="javaReference">Java reference.</param>
        /// <param name="transfer">Transfer.</param>
        protected FastTintedImageRenderer(nint javaReference, JniHandleOwnership transfer)
        : base(javaReference, transfer)
        {
        }

        /// <inheritdoc cref="OnElementChanged"/>
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Microsoft.Maui.Controls.Image> e)
        {
            base.OnElementChanged(e);

            this.UpdateTint();
        }

        /// <inheritdoc cref="OnElementPropertyChanged"/>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The tint is updated before the base class handles the change, and only for these two
            // property names.
            if (e.PropertyName is nameof(TintedFastImage.IsTintEnabled) or nameof(TintedFastImage.TintColor))
            {
                this.UpdateTint();
            }

            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// Handles cleanup when Dispose is being called on the instance.
        /// Can optionally be overridden by subclasses.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The flag is set before the helper is disposed, so a second Dispose(true) does not
            // dispose it again.
            if (!_isDisposed & disposing)
            {
                _isDisposed = true;
                _tintedImageImpl.MatchSome(fii => fii.Dispose());
                _tintedImageImpl = Option.None<TintedFastImageImpl>();
            }
            
            base.Dispose(disposing);
        }

        protected override void UpdateImage()
        {
            // After disposal, neither the image nor the tint is reloaded.
            if (this._isDisposed)
            {
                return;
            }

            base.UpdateImage();

            this.UpdateTint();
        }

        private void UpdateTint()
        {
            if (this._isDisposed)
            {
                return;
            }

            // This runs only when ElementHandle holds an element and the helper still exists. A
            // null TintColor is passed on as transparent.
            this.ElementHandle.MatchSome(element =>
            {
                this._tintedImageImpl.MatchSome(fii => 
                    fii.UpdateTint(element.IsTintEnabled , element.TintColor?.ToFormsColor() ?? Color.Transparent));
            });
        }
    }
}
