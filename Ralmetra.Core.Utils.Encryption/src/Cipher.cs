namespace Ralmetra.Core.Utils.Encryption
{
    /// <summary>
    /// Written as an int16 at the start of an encrypted stream and of a wrapped key container.
    /// AES128 is the zero value: a stream opened without a cipher writes it, and DecryptingStream
    /// takes an unset cipher for it.
    /// </summary>
    public enum Cipher : short
    {
        AES128 = 0,
        NONE = 1
    }
}
