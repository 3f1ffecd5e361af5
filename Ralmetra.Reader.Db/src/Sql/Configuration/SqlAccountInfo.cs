/*
 * Exposes the account's money balance, loyalty points, loyalty and Facebook flags, currency symbol
 * and decimal separator as properties. Each is backed by a key/value row in the Account table,
 * read on first use and then served from an in-memory field. Setters validate the value, write it
 * through updateProperty from the settings base class, and refresh the field. All setters except
 * the Facebook flag also stamp LastMoneyStoreDate, which NeedsMoneyStatusRefresh compares against
 * a caller's time. FormatMoney combines Money, DecimalSeparator and CurrencySymbol into a display
 * string, and clearCache makes the next reads of money, points and loyalty go back to the
 * database.
 */
using System;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Sql;

namespace Ralmetra.Reader.Db.Sql.Configuration
{
    class SqlAccountInfo : AAutoFillSettingsDb, IAccountInfo
    {
        /// <summary>
        /// Single-letter keys that identify each setting's row in the Account table.
        /// </summary>
        const string KEY_MONEY = "m";
        const string KEY_POINTS = "p";
        const string KEY_LOYAL = "l";
        const string KEY_CURRENCY = "c";
        const string KEY_SEPARATOR = "d";
        const string KEY_FACEBOOK = "f";

        /// <summary>
        /// The values -1, null and (char)0 mark a setting that has not been loaded yet. The setters
        /// reject negative money and points, a null or empty currency and a zero separator, so a
        /// stored value can never look like one of these markers.
        /// </summary>
        double money = -1;
        int points = -1;
        bool? isLoyal = null;
        string DEFAULT_CURRENCY = "zł";
        string currency = null;
        char separator = (char)0;
        const char DEFAULT_SEPARATOR = ',';
        bool? isLinkedToFace = null;

        /// <summary>
        /// Guards lastStore, which the setters write and NeedsMoneyStatusRefresh reads through
        /// LastMoneyStoreDate.
        /// </summary>
        readonly object dateLock = new object();
        DateTime? lastStore = null;

        /// <summary>
        /// The {0} placeholder receives the setting key as a quoted SQL literal, while :val is
        /// bound as a parameter.
        /// </summary>
        const string QUERY_UPDATE = "UPDATE Account SET value = :val WHERE key = '{0}'";

        const string QUERY_SELECT = "SELECT value FROM Account WHERE key = '{0}'";

        const string QUERY_INSERT = "INSERT INTO Account(value, key) VALUES (:val, '{0}')";

        /// <summary>
        /// Drops only the cached money, points and loyalty flag; currency, separator and the
        /// Facebook flag stay cached.
        /// </summary>
        internal void clearCache()
        {
            money = -1;
            points = -1;
            isLoyal = null;
        }

        #region IAccountInfo Members

        public double Money
        {
            get
            {
                if (money == -1)
                {
                    // The row holds a whole number of hundredths, so a stored 1234 reads as 12.34
                    // and a missing row gives 0.
                    long value = getProperty<long>(KEY_MONEY, 0);
                    money = Math.Round(value / 100.0, 2);
                }
                return money;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                // The amount is rounded to whole hundredths, so 12.34 is stored as 1234 and
                // anything finer than a hundredth is rounded away.
                updateProperty(KEY_MONEY, (long)Math.Round(value * 100), false);
                money = value;
                // A successful write moves the store stamp to now, so NeedsMoneyStatusRefresh for
                // any earlier time returns false afterwards.
                LastMoneyStoreDate = DateTime.Now;
            }
        }

        public bool IsLoyalUser
        {
            get
            {
                if (!isLoyal.HasValue)
                {
                    isLoyal = getProperty<bool>(KEY_LOYAL, false);
                }
                return isLoyal.Value;
            }
            set
            {
                updateProperty(KEY_LOYAL, value, false);
                bool val = value;
                isLoyal = val;
                LastMoneyStoreDate = DateTime.Now;
            }
        }

        public int Points
        {
            get
            {
                if (points == -1)
                {
                    points = getProperty<int>(KEY_POINTS, 0);
                }
                return points;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                updateProperty(KEY_POINTS, value, false);
                points = value;
                LastMoneyStoreDate = DateTime.Now;
            }
        }

        public string CurrencySymbol
        {
            get
            {
                if (currency == null)
                {
                    currency = getProperty<string>(KEY_CURRENCY, DEFAULT_CURRENCY);
                }
                return currency;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentOutOfRangeException();
                }
                updateProperty(KEY_CURRENCY, value, false);
                currency = value;
                LastMoneyStoreDate = DateTime.Now;
            }
        }

        public char DecimalSeparator
        {
            get
            {
                if (separator == 0)
                {
                    // The separator is kept as its character code; without a row, the code of ','
                    // is used, so a fresh account formats amounts with a comma.
                    int val = getProperty<int>(KEY_SEPARATOR, DEFAULT_SEPARATOR);
                    separator = (char)val;
                }
                return separator;
            }
            set
            {
                if (value == 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                updateProperty(KEY_SEPARATOR, value, false);
                separator = value;
                LastMoneyStoreDate = DateTime.Now;
            }
        }

        public string FormatMoney()
        {
            // Money.ToString follows the current culture, so the text may carry either '.' or ','
            // as its decimal mark; both cases are rewritten to DecimalSeparator below.
            string money = Money.ToString();

            char sep = DecimalSeparator;

            // Fix to remove the dot and insert a comma instead
            if (money.Contains("."))
            {
                money = money.Replace('.', sep);
            }
            else
            {
                money = money.Replace(',', sep);
            }
            int idx = money.LastIndexOf(sep);

            // Pads the amount to two decimals: with separator ',' the text "12,5" has idx 2 and
            // length 4, so one "0" is appended to give "12,50", and then 2 >= 5 - 2 is false and
            // the loop ends.
            while (idx != -1 && (idx >= money.Length - 2))
            {
                money += "0";
            }

            // A whole amount has no separator at all, so 12 becomes "12,00", and the result is
            // "12,00 zł" with the default symbol.
            if (idx == -1) money += string.Format("{0}00", sep);

            return string.Format("{0} {1}", money, CurrencySymbol);
        }

        public bool IsFacebookUser
        {
            get
            {
                if (!isLinkedToFace.HasValue)
                {
                    isLinkedToFace = getProperty<bool>(KEY_FACEBOOK, false);
                }
                return isLinkedToFace.Value;
            }
            set
            {
                // Unlike the other setters, this one leaves LastMoneyStoreDate unchanged.
                updateProperty(KEY_FACEBOOK, value, false);
                bool val = value;
                isLinkedToFace = val;
            }
        }

        public bool NeedsMoneyStatusRefresh(DateTime since)
        {
            // Returns true when since is at or after the last store: with the store at tick 500, a
            // since of tick 600 gives true and a since of tick 400 gives false.
            return since.Ticks >= LastMoneyStoreDate.Ticks;
        }

        #endregion

        internal DateTime LastMoneyStoreDate
        {
            get
            {
                lock (dateLock)
                {
                    if (!lastStore.HasValue)
                    {
                        // Until a setter has run on this instance, the application's last run time
                        // is used as the store time.
                        return Config.LastApplicationRun;
                    }
                    return lastStore.Value;
                }
            }
            private set
            {
                lock (dateLock)
                {
                    lastStore = value;
                }
            }
        }

        #region AAutoFillSettingsDb members

        protected override string UpdateQueryFormat
        {
            get { return QUERY_UPDATE; }
        }

        protected override string SelectQueryFormat
        {
            get { return QUERY_SELECT; }
        }

        protected override string InsertQueryFormat
        {
            get { return QUERY_INSERT; }
        }

        #endregion
    }
}
