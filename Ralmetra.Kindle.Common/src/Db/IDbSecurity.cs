namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>Encryption of the database file and the stored password, and the key that signs the plan data.</summary>
    public interface IDbSecurity
    {
        byte[] GetUnlimitedHmacKey();
        string Encrypt(string data);
        string DecryptPassword(string base64);
        byte[] EncryptBytes(byte[] data);
        byte[] DecryptBytes(byte[] data);
    }
}
