using System.Linq;
using Microsoft.Maui.Controls;
using Optional;

namespace Ralmetra.Extensions;

public static class StyleExtensions
{
    /// <summary>
    /// The value a style (or the style it is based on) sets for the property of that name, when it
    /// is a T; none when the style sets no such value.
    /// </summary>
    public static Option<T> GetPropertyValue<T>(this Style style, string propertyName)
    {
        for (var current = style; current != null; current = current.BasedOn)
        {
            var setter = current.Setters.FirstOrDefault(s => s.Property?.PropertyName == propertyName);
            if (setter != null)
            {
                return setter.Value is T value ? value.Some() : Option.None<T>();
            }
        }

        return Option.None<T>();
    }

    /// <summary>
    /// The application's keyed styles (App.xaml) that code-built views take.
    /// </summary>
    public static Style PrimaryLabelStyle(this Application application) => (Style)application.Resources["PrimaryLabel"];

    public static Style SecondaryLabelStyle(this Application application) => (Style)application.Resources["SecondaryLabel"];

    public static Style VeryLightLabelStyle(this Application application) => (Style)application.Resources["VeryLightLabel"];

    public static Style ThemedSeparatorStyle(this Application application) => (Style)application.Resources["ThemedBox"];

    public static Style ThemedNoConnectionSearchStackLayoutStyle(this Application application) =>
        (Style)application.Resources["ThemedNoConnectionSearchStackLayout"];
}
