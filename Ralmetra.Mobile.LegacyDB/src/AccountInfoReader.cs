using Ralmetra.Mobile.LegacyDB.Migrator;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads the account balance, points, loyalty flag and currency formatting from a key-value
    /// table, falling back to the defaults given for any key that is absent.
    /// </summary>
    public class AccountInfoReader : BaseLegacyDbReader<AccountInfoDto>
    {
        public override string TableName => "Account";

        protected override AccountInfoDto Read(SqliteConnection connection)
        {
            return new AccountInfoDto
            {
                Money = connection.GetKeyValueProperty(TableName, "m", 0),
                Points = connection.GetKeyValueProperty(TableName, "p", 0),
                IsLoyalUser = connection.GetKeyValueProperty(TableName, "l", false),
                CurrencySymbol = connection.GetKeyValueProperty(TableName, "c", "zł"),
                DecimalSeparator = (char)connection.GetKeyValueProperty(TableName, "d", (int)','),
            };
        }
    }
}
