/*
 * Describes the user's account state: a money balance with its currency symbol and decimal
 * separator, loyalty points and status, and a refresh check.
 */
using System;

namespace Ralmetra.Reader.Db.Configuration
{
    public interface IAccountInfo
    {
        double Money { get; set; }

        bool IsLoyalUser { get; set; }

        int Points { get; set; }

        String CurrencySymbol { get; set; }

        char DecimalSeparator { get; set; }

        string FormatMoney();

        bool NeedsMoneyStatusRefresh(DateTime since);

        bool IsFacebookUser { get; set; }
    }
}
