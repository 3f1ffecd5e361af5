/*
 * Colours a SimpleLabel's text with SelectedTextColor while IsSelected is true and with TextColor
 * otherwise. The colour is applied on attach and whenever any of those three properties changes,
 * each time after the base LabelRenderer has run.
 */
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Label = Microsoft.Maui.Controls.Label;
using Xamarin.Forms.Platform.Android;


namespace Ralmetra.Droid.Renderers
{
    public class SimpleLabelRenderer : LabelRenderer
    {
        public SimpleLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (!e.HasNewElement())
            {
                return;
            }

            // Runs after base.OnElementChanged, so this colour is the one left on the TextView
            // after the base setup.
            Controls.MatchSome(controls =>
            {
                SetTextColor(controls.Item1, controls.Item2);
            });
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Checked after the base handler has run, so for TextColor changes the colour chosen
            // here is the one left on the view.
            if (e.PropertyName == nameof(SimpleLabel.SelectedTextColor) ||
                e.PropertyName == nameof(SimpleLabel.IsSelected) ||
                e.PropertyName == nameof(Label.TextColor))
            {
                Controls.MatchSome(controls =>
                {
                    SetTextColor(controls.Item1, controls.Item2);
                });
            }
        }

        private static void SetTextColor(SimpleLabel forms, TextView native)
        {
            // An unset colour (null) leaves the text colour the view already has.
            var color = forms.IsSelected ? forms.SelectedTextColor : forms.TextColor;
            if (color != null)
            {
                native.SetTextColor(color.ToAndroid());
            }
        }

        /// <summary>
        /// Pairs the element, cast to SimpleLabel (the cast throws for any other Label), with the
        /// native TextView; SetTextColor is reached through MatchSome on this pair.
        /// </summary>
        private Option<(SimpleLabel, TextView)> Controls =>
            Element.SomeNotNull().Map(e => (SimpleLabel)e)
                .Merge(Control.SomeNotNull());
    }
}
