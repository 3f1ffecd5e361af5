/*
 * Wraps another IDbSerializer so that the serialized store is encrypted on write and decrypted
 * before loading, leaving the inner format untouched.
 */
using System;

namespace Ralmetra.Kindle.Common.Db
{
    public sealed class EncryptedSerializerDecorator : IDbSerializer
    {
        private readonly IDbSerializer inner;
        private readonly IDbSecurity security;

        public EncryptedSerializerDecorator(IDbSerializer inner, IDbSecurity security)
        {
            if (inner == null)
                throw new ArgumentNullException(nameof(inner));
            if (security == null)
                throw new ArgumentNullException(nameof(security));

            this.inner = inner;
            this.security = security;
        }

        byte[] IDbSerializer.GetBytes(Store store)
        {
            if (store == null)
                throw new ArgumentNullException(nameof(store));

            // Serializes first and then encrypts; LoadStore reverses this order, so both orders
            // must stay mirrored.
            var src = inner.GetBytes(store);
            var dst = security.EncryptBytes(src);
            return dst;
        }

        Store IDbSerializer.LoadStore(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // When the security cannot decrypt (for example, other machine identifiers with AES
            // security), the failure surfaces here before the inner serializer sees any data.
            var src = security.DecryptBytes(data);
            var result = inner.LoadStore(src);
            return result;
        }
    }
}
