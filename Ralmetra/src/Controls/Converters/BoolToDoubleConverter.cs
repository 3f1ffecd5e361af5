namespace Ralmetra.Controls.Converters;

/// <summary>
/// true gives PositiveValue, anything else NegativeValue (an opacity, a size...).
/// </summary>
public class BoolToDoubleConverter : BoolToValueConverter<double>
{
}
