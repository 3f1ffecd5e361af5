/*
 * Lets a SimpleLabel show SelectedTextColor while IsSelected is true and TextColor otherwise. It
 * keeps the base label mappings and routes all three colour-related properties to a single method
 * that picks one of the two colours and applies it to the native text view.
 */
using System;
using System.Reactive;
using AndroidX.AppCompat.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Optional;
using Optional.Linq;

namespace Ralmetra.Droid.MauiHandlers;

public class SimpleLabelHandler : LabelHandler
{
    public SimpleLabelHandler()
        : base(SimpleLabelMapper)
    {
    }

    /// <summary>
    /// Chained to the base Mapper so ordinary label properties still map. Each of the three keys
    /// recomputes the same choice, so changing either colour or the selection updates the text.
    /// </summary>
    static readonly IPropertyMapper<SimpleLabel, SimpleLabelHandler> SimpleLabelMapper = new PropertyMapper<SimpleLabel, SimpleLabelHandler>(Mapper)
    {
        [nameof(SimpleLabel.SelectedTextColor)] = MapSimpleLabelSelectedTextColor,
        [nameof(SimpleLabel.IsSelected)] = MapSimpleLabelSelectedTextColor,
        [nameof(SimpleLabel.TextColor)] = MapSimpleLabelSelectedTextColor
    };

    /// <summary>
    /// If the chosen colour is null, nothing is set and the view keeps its current colour; for
    /// example, a selected label with no SelectedTextColor keeps its previous colour.
    /// </summary>
    static void MapSimpleLabelSelectedTextColor(SimpleLabelHandler handler, SimpleLabel label)
    {
        Option.Some<Func<AppCompatTextView, Color, Unit>>(ActionExtensions.ToFunc<AppCompatTextView, Color>((
                nativeControl, color) =>
            {
                nativeControl.SetTextColor(color.ToAndroid());
            }))
            .Apply(handler.PlatformView.SomeNotNull())
            .Apply(label.SomeNotNull().FlatMap(l => (l.IsSelected ? l.SelectedTextColor : l.TextColor).SomeNotNull()));
    }
}
