using Optional.Unsafe;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;
using System.ComponentModel;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// The stored AccountInfo read and changed through its methods; each change runs in a write transaction.
    /// </summary>
    public interface IAccountInfo : IConfigItem, INotifyPropertyChanged
    {
        int Id { get; }

        double Money { get; }

        bool IsLoyalUser { get; }

        int Points { get; }

        string CurrencySymbol { get; }

        char DecimalSeparator { get; }

        void UpdateIsLoyalUser(bool isLoyal);

        void UpdateLocaleInfo(char decimalSeparator, string currencySymbol);

        void RestoreDefault();
    }
}
