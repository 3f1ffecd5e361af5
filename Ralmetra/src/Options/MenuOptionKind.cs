/*
 * Kinds of menu options; ChangeName is 0 and therefore the default value.
 */
namespace Ralmetra.Options
{
    public enum MenuOptionKind
    {
        ChangeName,
        AddToCollection,
        Remove,
        Rate,
        EditRate,
        MarkAsRead,
        Share,
        RemoveFiles,
        MoveToTrash,
        OpenInCatalogue,
    }
}
