/*
 * Holds one account's money, points, loyalty flag and locale settings (currency symbol and decimal
 * separator) as a Realm object that can also exist unmanaged. Each property uses its private field
 * while the object is unmanaged and the Realm accessors once it is managed, so the field
 * initializers only give the values of a freshly constructed instance. The update, import and
 * restore methods each group their assignments in one Write call, and none of them touches Id.
 */
using Optional.Unsafe;
using PropertyChanged;
using Realms;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.LegacyDB.Models.Settings;

namespace Ralmetra.Mobile.Db.Settings.Models
{
	[Preserve(AllMembers = true)]
	internal class AccountInfo : RealmObject, IAccountInfo, IImportAccountInfo
	{
		private const string DefaultCurrency = "zł";

		private const char DefaultSeparator = ',';

		/// <summary>
		/// The _id initializer uses this constant, so every newly constructed instance gets primary
		/// key 1.
		/// </summary>
		public const int AccountInfoId = 1;

		private int _id = AccountInfoId;

		private double _money;

		private bool _isLoyalUser;

		private int _points;

		private string _currencySymbol = DefaultCurrency;

		private char _decimalSeparator = DefaultSeparator;

		/// <summary>
		/// While unmanaged, the setter stores the field and raises the change itself, because
		/// DoNotNotify stops the PropertyChanged weaver from adding that; once managed, the key
		/// goes through SetValueUnique instead of SetValue.
		/// </summary>
		[PrimaryKey]
		[DoNotNotify]
		public int Id
		{
			get { return IsManaged ? (int) GetValue(nameof(Id)) : _id; }
			set
			{
				if (!IsManaged)
				{
					_id = value;
					RaisePropertyChanged(nameof(Id));
				}
				else
				{
					SetValueUnique(nameof(Id), value);
				}
			}
		}

		[DoNotNotify]
		public double Money
		{
			get { return IsManaged ? (double) GetValue(nameof(Money)) : _money; }
			set
			{
				if (!IsManaged)
				{
					_money = value;
					RaisePropertyChanged(nameof(Money));
				}
				else
				{
					SetValue(nameof(Money), value);
				}
			}
		}

		[DoNotNotify]
		public bool IsLoyalUser
		{
			get { return IsManaged ? (bool) GetValue(nameof(IsLoyalUser)) : _isLoyalUser; }
			set
			{
				if (!IsManaged)
				{
					_isLoyalUser = value;
					RaisePropertyChanged(nameof(IsLoyalUser));
				}
				else
				{
					SetValue(nameof(IsLoyalUser), value);
				}
			}
		}

		[DoNotNotify]
		public int Points
		{
			get { return IsManaged ? (int) GetValue(nameof(Points)) : _points; }
			set
			{
				if (!IsManaged)
				{
					_points = value;
					RaisePropertyChanged(nameof(Points));
				}
				else
				{
					SetValue(nameof(Points), value);
				}
			}
		}

		[DoNotNotify]
		public string CurrencySymbol
		{
			get { return IsManaged ? (string) GetValue(nameof(CurrencySymbol)) : _currencySymbol; }
			set
			{
				if (!IsManaged)
				{
					_currencySymbol = value;
					RaisePropertyChanged(nameof(CurrencySymbol));
				}
				else
				{
					SetValue(nameof(CurrencySymbol), value);
				}
			}
		}

		[DoNotNotify]
		public char DecimalSeparator
		{
			get { return IsManaged ? (char) GetValue(nameof(DecimalSeparator)) : _decimalSeparator; }
			set
			{
				if (!IsManaged)
				{
					_decimalSeparator = value;
					RaisePropertyChanged(nameof(DecimalSeparator));
				}
				else
				{
					SetValue(nameof(DecimalSeparator), value);
				}
			}
		}

		public void UpdateIsLoyalUser(bool isLoyal)
		{
			this.Write(() => IsLoyalUser = isLoyal);
		}

		public void UpdateLocaleInfo(char decimalSeparator, string currencySymbol)
		{
			this.Write(() =>
			{
				DecimalSeparator = decimalSeparator;
				CurrencySymbol = currencySymbol;
			});
		}

		/// <summary>
		/// Copies the five data fields from the legacy DTO in one Write, taking each value as
		/// given; Id keeps its current value.
		/// </summary>
		public void ImportLegacyData(AccountInfoDto accountInfoDto)
		{
			this.Write(() =>
			{
				CurrencySymbol = accountInfoDto.CurrencySymbol;
				IsLoyalUser = accountInfoDto.IsLoyalUser;
				DecimalSeparator = accountInfoDto.DecimalSeparator;
				Money = accountInfoDto.Money;
				Points = accountInfoDto.Points;
			});
		}

		/// <summary>
		/// Resets every field except Id to the same values the field initializers give a new
		/// instance: default currency symbol and separator, not loyal, zero money and zero points.
		/// </summary>
		public void RestoreDefault()
		{
			this.Write(() =>
			{
				CurrencySymbol = DefaultCurrency;
				IsLoyalUser = false;
				DecimalSeparator = DefaultSeparator;
				Money = 0.0;
				Points = 0;
			});
		}
	}
}
