/*
 * Names two viewer load actions: loading HTML and evaluating a target position.
 */
namespace Ralmetra.Viewer
{
    public enum ContentLoadAction
    {
        LoadHtml,
        EvalTargetPosition
    }
}
