/*
 * App-wide settings on top of shared preferences, with each typed property read from or written to
 * its own prefixed key.
 */
using Android.Content;
using System;

namespace Ralmetra.UserPreferences
{
	public class AppSettings : BaseSettings
	{
		private const string KeyPrefix = "App_";
		private const string LastLoginUserNameKey = KeyPrefix + "LastLoginUserName";
		private const string LastLoginPasswordKey = KeyPrefix + "LastLoginPassword";
		private const string AskForRateShownKey = KeyPrefix + "AskForRateShown";
		private const string CurrentVersionKey = KeyPrefix + "CurrentVersion";
		private const string IsTabletFixKey = KeyPrefix + "IsTablet";
		private const string LastErrorDateKey = KeyPrefix + "LastErrorDate";

		/// <summary>
		/// These two login properties live only in memory on this instance; they are never read
		/// from or written to preferences.
		/// </summary>
		public string LastLoginUserName { get; set; }

		public string LastLoginPassword { get; set; }

		public bool AskForRateShown
		{
			get { return _sharedPrefs.GetBoolean(AskForRateShownKey, false); }
			set { WriteBoolean(AskForRateShownKey, value); }
		}

		public int CurrentVersion
		{
			get { return _sharedPrefs.GetInt(CurrentVersionKey, 0); }
			set { WriteInt(CurrentVersionKey, value); }
		}

		/// <summary>
		/// A three-state value stored as an int: -1 (also the default when the key is missing)
		/// means null, 1 means true and 0 means false.
		/// </summary>
		public bool? IsTabletCompatibility
		{
			get
			{
				var val = _sharedPrefs.GetInt(IsTabletFixKey, -1);
				if (val == -1)
				{
					return null;
				}
				return val == 1;
			}
			set
			{
				var val = -1;
				if (value.HasValue)
				{
					val = value.Value ? 1 : 0;
				}
				WriteInt(IsTabletFixKey, val);
			}
		}

		/// <summary>
		/// Stored as ticks; a missing key reads as 0 ticks, which is DateTime.MinValue.
		/// </summary>
		public DateTime LastErrorDate
		{
			get { return new DateTime(_sharedPrefs.GetLong(LastErrorDateKey, 0)); }
			set { WriteLong(LastErrorDateKey, value.Ticks); }
		}

		public AppSettings(ISharedPreferences sharedPrefs)
			: base(sharedPrefs)
		{
			// Each construction deletes any stored login name and password keys and commits at
			// once.
			var editor = sharedPrefs.Edit();
			editor.Remove(LastLoginUserNameKey);
			editor.Remove(LastLoginPasswordKey);
			editor.Commit();
		}
	}
}
