/*
 * Holds a publication's encryption key bytes and initialization vector as a Realm object and
 * exposes them together as one EncryptionKey value. Both arrays are marked Required, and the type
 * declares no primary key.
 */
using Ralmetra.Core.Utils.Encryption;
using Optional;
using Optional.Unsafe;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    [PreserveAttribute(true, false), WovenAttribute(typeof(PublicationKey.RealmHelper))]
    internal class PublicationKey : RealmObject, IPublicationKey
    {
        Option<EncryptionKey> _encryptionKey = Option.None<EncryptionKey>();

        [Required]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public byte[] EncryptionKey { get => IsManaged ? (byte[])GetValue(nameof(EncryptionKey)) : _encryptionKeyValue; set { if (!IsManaged) { _encryptionKeyValue = value; RaisePropertyChanged(nameof(EncryptionKey)); } else SetValue(nameof(EncryptionKey), value); } }
        private byte[] _encryptionKeyValue;

        [Required]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public byte[] EncryptionInitVector { get => IsManaged ? (byte[])GetValue(nameof(EncryptionInitVector)) : _encryptionInitVector; set { if (!IsManaged) { _encryptionInitVector = value; RaisePropertyChanged(nameof(EncryptionInitVector)); } else SetValue(nameof(EncryptionInitVector), value); } }
        private byte[] _encryptionInitVector;

        /// <summary>
        /// Built from the two stored arrays on first read and cached per instance, so later writes
        /// to those arrays do not change the key this instance returns. Inside the getter, new
        /// EncryptionKey() names the type, while key = EncryptionKey reads the byte[] property of
        /// the same name.
        /// </summary>
        public EncryptionKey Key
        {
            get
            {
                if (!_encryptionKey.HasValue)
                {
                    var key = new EncryptionKey()
                    {
                        iv = EncryptionInitVector,
                        key = EncryptionKey
                    };

                    _encryptionKey = key.SomeNotNull();
                }

                // SomeNotNull on a freshly constructed object always holds a value, so
                // ValueOrFailure does not fail here.
                return _encryptionKey.ValueOrFailure();
            }
        }


        [Preserve]
        public PublicationKey() { }

        private class RealmHelper : IRealmObjectHelper
        {
            public IRealmObjectBase CreateInstance() => new PublicationKey();

            public ManagedAccessor CreateAccessor() => null;

            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var publicationKey = (PublicationKey)instance;
                // Both arrays are copied whatever skipDefaults says, because both properties are
                // Required.
                publicationKey.EncryptionKey = publicationKey._encryptionKeyValue;
                publicationKey.EncryptionInitVector = publicationKey._encryptionInitVector;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                // No primary key is declared, so false is returned with a null value.
                value = null;
                return false;
            }

            [Preserve]
            public RealmHelper() { }
        }
    }
}
