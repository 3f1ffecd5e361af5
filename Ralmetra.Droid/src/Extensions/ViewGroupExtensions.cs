/*
 * Inflates a layout resource for a parent view. It yields an empty option if the context, inflater
 * or result is null, and a null parent throws.
 */
using System;
using Android.Content;
using Android.Views;
using Optional;

namespace Ralmetra.Droid.Extensions
{
    public static class ViewGroupExtensions
    {
        public static Option<View> InflateView(this ViewGroup parentView, int resourceId)
        {
            if (parentView == null)
                throw new ArgumentNullException(nameof(parentView));

            // False leaves the inflated view unattached; the parent only supplies layout
            // parameters.
            return parentView.Context
                .SomeNotNull()
                .FlatMap(context => LayoutInflater.From(context).SomeNotNull())
                .FlatMap(inflater => inflater.Inflate(resourceId, parentView, false).SomeNotNull());
        }
    }
}
