/*
 * The four kinds of change applied to a publication's shelf membership.
 */
namespace Ralmetra.Mobile.Domain.Collections
{
    internal enum CollectionChangeAction
    {
        Add,
        Remove,
        Toggle,
        Restore
    }
}
