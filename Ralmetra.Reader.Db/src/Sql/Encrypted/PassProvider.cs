/*
 * Derives the two key components used by the encrypted store. ComponentTwo comes from the
 * platform's device code: on tablets the middle byte is moved by one, the bytes are MD5-hashed,
 * and getValue reads the hash bytes as pairs of hex characters. ComponentOne writes bytes of an
 * MD5 of the configured user name into a string built around the Mac value, and caches the result
 * per user name. Either component can be corrected by a stored byte diff, which FixDeviceCode
 * computes from an older activation code.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Native.Platforms.Utils;
using Ralmetra.Core.Utils.Encryption;
namespace Ralmetra.Reader.Db.Sql.Encrypted
{
    class PassProvider : IPasswordProvider, IPasswordProviderInternal
    {
        /// <summary>
        /// A single shared provider, used by KeyStore and by the static Init properties; the
        /// protected constructor means only this class and subclasses can create another.
        /// </summary>
        internal static IPasswordProviderInternal instance = new PassProvider();

        protected PassProvider() { }

        /// <summary>
        /// InitOne, InitDevIdTwo, InitPassOne and InitPassTwo all return ComponentOne, while
        /// InitTwo and InitDevIdOne return ComponentTwo.
        /// </summary>
        internal static byte[] InitOne
        {
            get { return instance.ComponentOne; }
        }

        internal static byte[] InitTwo
        {
            get { return instance.ComponentTwo; }
        }

        internal static byte[] InitDevIdOne
        {
            get { return instance.ComponentTwo; }
        }

        internal static byte[] InitDevIdTwo
        {
            get { return instance.ComponentOne; }
        }

        internal static byte[] InitPassOne
        {
            get { return instance.ComponentOne; }
        }

        internal static byte[] InitPassTwo
        {
            get { return instance.ComponentOne; }
        }

        /// <summary>
        /// Each read recomputes userKey, which only hashes again when the user name has changed,
        /// and then applies ComponentOneDiff if one is set.
        /// </summary>
        public byte[] ComponentOne
        {
            get
            {
                byte[] w = userKey;
                if (ComponentOneDiff != null)
                    w = ArrayUtils.ApplyDiff(w, ComponentOneDiff);
                return w;
            }
        }

        public byte[] ComponentTwo
        {
            get
            {
                byte[] w = deviceKey;
                if (ComponentTwoDiff != null)
                    w = ArrayUtils.ApplyDiff(w, ComponentTwoDiff);
                return w;
            }
        }

        /// <summary>
        /// FixDeviceCode needs the device key without a diff, because ComponentTwo would already
        /// include any earlier diff.
        /// </summary>
        public byte[] ComponentTwo_nodiff
        {
            get
            {
                return deviceKey;
            }
        }

        public byte[] ComponentTwo_1(byte[] c)
        {
            return deviceKeyFrom(c);
        }

        public byte[] ComponentOneDiff
        {
            get;
            set;
        }

        public byte[] ComponentTwoDiff
        {
            get;
            set;
        }

        /// <summary>
        /// Derives the key from the old activation code, compares it with the current key without a
        /// diff, and stores ArrayUtils.DiffArrays of the two as ComponentTwoDiff for ComponentTwo
        /// to apply from then on.
        /// </summary>
        public void FixDeviceCode(string oldActivationCode)
        {
            byte[] original = ComponentTwo_1(Encoding.ASCII.GetBytes(oldActivationCode));
            byte[] old_v = ComponentTwo_nodiff;
            byte[] diff = ArrayUtils.DiffArrays(original, old_v);
            ComponentTwoDiff = diff;
        }

        /// <summary>
        /// Instance hasher shared by deviceKey, deviceKeyFrom and userKey; DeriveComponentTwo uses
        /// the static Md5 so that it needs no instance.
        /// </summary>
        MD5 md5 = new MD5CryptoServiceProvider();

        byte[] deviceKey
        {
            get
            {
                byte[] str = Platform.Instance.NativeLib.getDeviceCode();
                if (Platform.Instance.NativeLib.IsTablet)
                {
                    // On tablets the middle byte is raised by one, or lowered when it is already
                    // 0xFF, so it never wraps to 0. This changes the array returned by
                    // getDeviceCode in place.
                    byte middleByte = str[str.Length / 2];
                    if (middleByte < 0xFF)
                        str[str.Length / 2] = (byte)(middleByte + 1);
                    else
                        str[str.Length / 2] = (byte)(middleByte - 1);
                }
                return getValue(md5.ComputeHash(str));
            }
        }

        /// <summary>
        /// Repeats the deviceKey steps for a supplied code; on tablets the caller's array is
        /// changed in place, and DeriveComponentTwo does the same.
        /// </summary>
        byte[] deviceKeyFrom(byte[] c)
        {
            byte[] str = c;
            if (Platform.Instance.NativeLib.IsTablet)
            {
                byte middleByte = str[str.Length / 2];
                if (middleByte < 0xFF)
                    str[str.Length / 2] = (byte)(middleByte + 1);
                else
                    str[str.Length / 2] = (byte)(middleByte - 1);
            }
            return getValue(md5.ComputeHash(str));
        }

        public static byte[] DeriveComponentTwo(byte[] c)
        {
            byte[] str = c;
            if (Platform.Instance.NativeLib.IsTablet)
            {
                byte middleByte = str[str.Length / 2];
                if (middleByte < 0xFF)
                    str[str.Length / 2] = (byte)(middleByte + 1);
                else
                    str[str.Length / 2] = (byte)(middleByte - 1);
            }
            return getValue(Md5.ComputeHash(str));
        }

        private String lastUserName;
        private byte[] lastHash;

        protected String mac;

        static readonly MD5 Md5 = new MD5CryptoServiceProvider();

        byte[] userKey
        {
            get
            {
                byte[] deviceCode = null;
                deviceCode = getDeviceCode();

                // Hashes again only for a non-empty user name that differs from the cached one.
                // Until a name has been seen, the getter returns the initial null.
                if (!string.IsNullOrEmpty(SqlConfig.Instance.UserName) && this.lastUserName != SqlConfig.Instance.UserName)
                {
                    lastHash = md5.ComputeHash(Encoding.UTF8.GetBytes(SqlConfig.Instance.UserName));
                    lastUserName = SqlConfig.Instance.UserName;
                    lastHash = mixUserHash(deviceCode, lastHash);
                }
                return lastHash;
            }
        }

        /// <summary>
        /// Returns src unchanged when usr is null or shorter than 16 bytes. Otherwise every fifth
        /// byte of usr is copied over a copy of src, starting at usr[9] % 5. Example: usr[9] = 12
        /// starts at 2 and writes indexes 2, 7 and 12, stopping at the end of the shorter array.
        /// </summary>
        byte[] mixUserHash(byte[] src, byte[] usr)
        {
            if (usr == null || usr.Length < 16)
                return src;

            byte[] dest = new byte[src.Length];
            Array.Copy(src, dest, src.Length);
            for (int i = usr[9] % 5; i < dest.Length && i < usr.Length; i += 5)
                dest[i] = usr[i];
            return dest;
        }

        /// <summary>
        /// Reads byte pairs as lowercase hex digits into up to 16 output bytes, starting at index 1
        /// and skipping '-'. A byte below 'a' has '0' subtracted, and any other has 'W' subtracted,
        /// so 'a' gives 10. Example: '3' then 'f' gives (3 &lt;&lt; 4) + 15 = 63. Output bytes the
        /// loop does not reach stay 0.
        /// </summary>
        public static byte[] getValue(byte[] str)
        {
            byte[] ret = new byte[16];
            int tabidx = 0;
            int start = 1; // skip first char
            for (int i = start; i < str.Length - 1 && tabidx < ret.Length; i++)
            {
                if (str[i] == '-')
                {
                    continue; // skip hyphen
                }
                ret[tabidx] = (byte)(str[i + 1] - (str[i + 1] < (byte)'a' ? '0' : 'W')); // low nibble
                ret[tabidx++] += (byte)((str[i] - (str[i] < (byte)'a' ? '0' : 'W')) << 4); // high nibble
                i++;
            }
            return ret;
        }

        /// <summary>
        /// The device string joins a fixed platform label with Mac, which a subclass may override
        /// and which falls back to a constant when mac is unset.
        /// </summary>
        private byte[] getDeviceCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Android||Android 2.2+");
            sb.Append("||");
            sb.Append(Mac);
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        protected virtual String Mac
        {
            get { return mac ?? "0000-1111-2222-3333"; }
        }
    }
}
