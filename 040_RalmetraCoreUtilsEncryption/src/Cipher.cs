namespace Ralmetra.Core.Utils.Encryption
{
    /// <summary>
    /// Written as an int16 at the start of an encrypted stream and of a wrapped key container.
    /// </summary>
    public enum Cipher : short
    {
        NONE = 0,
        AES128 = 1
    }
}
