namespace Ralmetra.Kindle.Db.Models
{
    /// <summary>
    /// Marks a model stored in the Kindle realm, so the generic read and write repositories accept it.
    /// </summary>
    public interface IKindlePersistedItem
    {
    }
}
