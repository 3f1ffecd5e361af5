/*
 * Gives the outcomes of an open-file check: the file can be opened, it needs permission, or a
 * general error occurred.
 */
namespace Ralmetra.Publication.ExternalEpub
{
    public enum OpenFileResult
    {
        CanBeOpen,
        NeedsPermission,
        GeneralError
    }
}
