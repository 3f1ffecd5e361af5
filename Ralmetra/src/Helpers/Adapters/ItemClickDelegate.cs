/*
 * Callback that receives the id of a clicked item as a long.
 */
namespace Ralmetra.Helpers.Adapters
{
    public delegate void ItemClickDelegate(long id);
}
