/*
 * Content kinds a field can report, with None as the zero default.
 */
namespace Ralmetra.Controls.Effects;

public enum AutofillContentType
{
    None,
    Username,
    Password,
    Other
}
