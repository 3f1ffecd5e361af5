namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Represents an item identified by a textual identifier.
    /// </summary>
    public interface IItemWithId
    {
        /// <summary>
        /// Textual id, unlike the numeric Id used by versions.
        /// </summary>
        string Id { get; }
    }
}
