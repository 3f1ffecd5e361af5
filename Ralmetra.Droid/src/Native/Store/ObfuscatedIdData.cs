using System;
using System.Globalization;

namespace Ralmetra.Droid.Native.Store
{
    /// <summary>
    /// The account a Google Play purchase is tied to, as the purchase's obfuscated account id
    /// carries it: the device account id in invariant decimal text. A restore reads it back from the
    /// purchase, and the same text is the password of the account the purchase token signs in to.
    /// </summary>
    public class ObfuscatedIdData
    {
        public long Id { get; set; }

        public string Password => ToString();

        /// <summary>
        /// Throws FormatException when the purchase carries no account id of this form.
        /// </summary>
        public static ObfuscatedIdData Parse(string obfuscatedAccountId)
        {
            if (obfuscatedAccountId == null)
                throw new FormatException("The purchase carries no obfuscated account id.");

            return new ObfuscatedIdData
            {
                Id = long.Parse(obfuscatedAccountId, NumberStyles.None, CultureInfo.InvariantCulture)
            };
        }

        public override string ToString() => Id.ToString(CultureInfo.InvariantCulture);
    }
}
