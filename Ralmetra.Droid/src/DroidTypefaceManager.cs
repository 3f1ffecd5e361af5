/*
 * Loads the app's three bundled fonts from the application's assets. Each typeface is created on
 * its first access and then reused for the life of the manager instance, so creating a manager
 * reads no assets.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Ralmetra.Droid.Controls;
using System;


namespace Ralmetra.Droid {
    public class DroidTypefaceManager : IDroidTypefaceManager {
        public Typeface MontserratBold => _montserratBold.Value;
        public Typeface MontserratSemiBold => _montserratSemiBold.Value;
        public Typeface Roboto => _roboto.Value;

        private readonly Lazy<Typeface> _montserratBold = new Lazy<Typeface>(
            () => Typeface.CreateFromAsset(Application.Context.Assets, NativeFonts.MontserratBold));

        private readonly Lazy<Typeface> _montserratSemiBold = new Lazy<Typeface>(
            () => Typeface.CreateFromAsset(Application.Context.Assets, NativeFonts.MontserratSemiBold));

        private readonly Lazy<Typeface> _roboto = new Lazy<Typeface>(
            () => Typeface.CreateFromAsset(Application.Context.Assets, NativeFonts.Roboto));
    }
}
