/*
 * Implements IDbSecurity without transformation: strings and bytes pass through unchanged, and the
 * HMAC key is the same fixed 16-byte value on every run and machine.
 */
using System;

namespace Ralmetra.Kindle.Common.Db
{
    public class DummySecurity : IDbSecurity
    {
        static readonly Guid Seed = Guid.Parse("8CE53AFA-9071-448A-8FFB-966225164C91");

        public byte[] GetUnlimitedHmacKey()
        {
            return Seed.ToByteArray();
        }

        public string Encrypt(string pass)
        {
            return pass;
        }

        public string DecryptPassword(string pass)
        {
            return pass;
        }

        public byte[] EncryptBytes(byte[] data)
        {
            return data;
        }

        public byte[] DecryptBytes(byte[] data)
        {
            return data;
        }
    }
}
