/*
 * Gives an item a string identifier through a single read-only Id property.
 */
namespace Ralmetra.Mobile.LegacyDB.Models
{
    public interface IItemWithId
    {
        string Id { get; }
    }
}
