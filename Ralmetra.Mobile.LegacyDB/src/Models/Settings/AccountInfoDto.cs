/*
 * Settable record of an account's money balance, loyalty flag, points, currency symbol and decimal
 * separator.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Settings
{
    public class AccountInfoDto
    {
        /// <summary>
        /// Money is a double, so this class applies no fixed-point rounding.
        /// </summary>
        public double Money { get; set; }
        
        public bool IsLoyalUser { get; set; }

        public int Points { get; set; }

        public string CurrencySymbol { get; set; }

        public char DecimalSeparator { get; set; }
    }
}
