/*
 * Outcomes a dialog can report. Numbering starts at 1, so Cancel is 5, and default(DialogResult),
 * which is 0, matches no member.
 */
namespace Ralmetra.Dialogs.Results
{
    public enum DialogResult
    {
        Positive = 1,
        PositiveChecked,
        Negative,
        NegativeChecked,
        Cancel,
    }
}
