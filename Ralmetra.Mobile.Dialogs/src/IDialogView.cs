/*
 * Exposes dialog content as an untyped object for the showing code to use.
 */
namespace Ralmetra.Mobile.Dialogs
{
    public interface IDialogView
    {
        object View { get; }
    }
}
