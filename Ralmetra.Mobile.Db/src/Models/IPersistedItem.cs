namespace Ralmetra.Mobile.Db.Models
{
    /// <summary>
    /// Marks a model stored in the realm, so the generic read and write repositories accept it.
    /// </summary>
    public interface IPersistedItem
    {
    }
}
