namespace Ralmetra.Dialogs.Results;

public static class DialogResultExtensions
{
    /// <summary>
    /// A question's answer: a positive result (its option ticked or not) runs onAllow, any other
    /// result onDisallow.
    /// </summary>
    public static void AnswerQuestion(this DialogResult result, Action onAllow, Action onDisallow)
    {
        if (result is DialogResult.Positive or DialogResult.PositiveChecked)
        {
            onAllow();
        }
        else
        {
            onDisallow();
        }
    }
}
