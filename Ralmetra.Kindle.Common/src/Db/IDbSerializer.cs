namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>Turns the store into the database file's bytes and back.</summary>
    public interface IDbSerializer
    {
        byte[] GetBytes(Store store);
        Store LoadStore(byte[] data);
    }
}
