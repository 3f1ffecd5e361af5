/*
 * Brings the configuration database schema up to CONF_DB_VERSION by running raw SQL scripts stored
 * as resources. The stored version comes from the config_db_version column. When that column is
 * absent, non-positive or unreadable, the schema is probed for specific columns to estimate which
 * release created it. NeedsUpgrade caches the detected version in a static field, and UpgradeDb
 * then reuses it instead of probing again. UpgradeDb runs every script keyed at or above that
 * version, then records CONF_DB_VERSION.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Ralmetra.Reader.Db;

namespace Ralmetra.Android.Eink
{
	internal class ConfDbUpdater : AbstractDbUpdater
	{
		#region Fields

		/// <summary>
		/// Version markers; a script in the migration map runs when the database version is at or
		/// below its key.
		/// </summary>
		private const int CONF_DB_OLD_APP = 0;
		private const int CONF_DB_UNLIMITED = 2000000;
		private const int CONF_DB_TRANSFER_METHOD = 2000900;
		private const int CONF_DB_DEVICE_COUNT = 2001100;
		private const int CONF_DB_PLAY = 2002000;
		private const int CONF_DB_WORD_LIMITS = 2002200;
		private const int CONF_DB_FONT_BOLD = 2004002;
		private const int CONF_DB_EXT_WORD_LIMITS = 2004400;
		private const int CONF_DB_AUDIO_SETTINGS = 2006600;
		private const int CONF_DB_SYNCHROBOOKS = 2008800;
		private const int CONF_DB_I18N = 2053000;
		private const int CONF_DB_SYNCHROBOOKS_2 = 2056000;
		private const int CONF_DB_KMK = 20564000;
		private const int CONF_DB_FREEBOOKS = 20590000;
		private const int CONF_DB_COLLECTIONS = 20600000;

		/// <summary>
		/// Target version: nothing runs once the stored version reaches it, and no migration keyed
		/// at or above it is ever selected.
		/// </summary>
		internal const int CONF_DB_VERSION = 20600000;

		/// <summary>
		/// Maps a version marker to the raw resource id of its SQL script; read-only after
		/// construction.
		/// </summary>
		private readonly IReadOnlyDictionary<int, int> _migrations;

		/// <summary>
		/// Static, so it is shared by all instances; it is null until NeedsUpgrade or UpgradeDb has
		/// filled it.
		/// </summary>
		private static int? _currentVersion;

		private static string Tag { get { return typeof(ConfDbUpdater).ToString(); } }

		#endregion

		#region Constructor

		internal ConfDbUpdater()
		{
			var migrations = new Dictionary<int, int>
			{
				{ CONF_DB_OLD_APP, Resource.Raw.UpdateFromConfOldAppToConfDbVersion },
				{ CONF_DB_UNLIMITED, Resource.Raw.UpdateFromConfUnlimitedToConfDbVersion },
				{ CONF_DB_TRANSFER_METHOD, Resource.Raw.UpdateFromConfTransferMethodToConfDbVersion },
				{ CONF_DB_DEVICE_COUNT, Resource.Raw.UpdateFromConfDeviceCountToConfDbVersion },
				{ CONF_DB_PLAY, Resource.Raw.UpdateFromConfPlayToConfDbVersion },
				{ CONF_DB_WORD_LIMITS, Resource.Raw.UpdateFromConfWordLimitsToConfDbVersion },
				{ CONF_DB_FONT_BOLD, Resource.Raw.UpdateFromConfFontBoldToConfDbVersion },
				{ CONF_DB_EXT_WORD_LIMITS, Resource.Raw.UpdateFromConfExtWordLimitsToConfDbVersion },
				{ CONF_DB_AUDIO_SETTINGS, Resource.Raw.UpdateFromConfAudioSettingsToConfDbVersion },
				{ CONF_DB_SYNCHROBOOKS, Resource.Raw.UpdateFromConfSynchrobooksToConfDbVersion },
				{ CONF_DB_I18N, Resource.Raw.UpdateFromConfI18nToConfDbVersion },
				{ CONF_DB_SYNCHROBOOKS_2, Resource.Raw.UpdateFromConfSynchrobooks2ToConfDbVersion },
				{ CONF_DB_KMK, Resource.Raw.UpdateFromConfKmkToConfDbVersion },
				{ CONF_DB_FREEBOOKS, Resource.Raw.UpdateFromConfFreebooksToConfDbVersion }
			};

			_migrations = new System.Collections.ObjectModel.ReadOnlyDictionary<int, int>(migrations);
		}

		#endregion

		#region Methods

		/// <summary>
		/// A missing column yields -1, so -1, 0 and any exception all fall through to the schema
		/// probe in GetLegacyDbVersion; only a positive stored value is returned directly.
		/// </summary>
		internal static int GetCurrentDbVersion()
		{
			LogService.LogEvent(Tag, "GetCurrentDbVersion started");
			int? result;

			try
			{
				var dbVersion = Config.Instance.ColumnExists("Config", "config_db_version") ? Config.Instance.ConfigDbVersion : -1;
				LogService.LogEvent(Tag, $"GetCurrentDbVersion is {dbVersion}");

				if (dbVersion > 0)
				{
					return (int)dbVersion;
				}
			}
			catch (Exception ex)
			{
				LogService.LogEvent(Tag, "GetCurrentDbVersion exception: " + ex.Message + Environment.NewLine + ex.StackTrace);
			}

			result = GetLegacyDbVersion();
			LogService.LogEvent(Tag, $"GetCurrentDbVersion legacy version is {result}");
			return result.Value;
		}

		internal static bool NeedsUpgrade()
		{
			LogService.LogEvent(Tag, "NeedsUpgrade started");
			// Cached so that a following UpgradeDb call skips the second read and probe.
			_currentVersion = GetCurrentDbVersion();
			LogService.LogEvent(Tag, $"NeedsUpgrade currentVersion value acquired {_currentVersion}");
			return _currentVersion.Value < CONF_DB_VERSION;
		}

		internal void UpgradeDb(RalmetraApplication app)
		{
			LogService.LogEvent(Tag, "UpgradeDb started");

			if (!_currentVersion.HasValue)
			{
				_currentVersion = GetCurrentDbVersion();
				LogService.LogEvent(Tag, $"UpgradeDb currentVersion value acquired {_currentVersion}");
			}

			if (_currentVersion >= CONF_DB_VERSION)
			{
				LogService.LogEvent(Tag, $"UpgradeDb currentVersion {_currentVersion} >= {CONF_DB_VERSION} CONF_DB_VERSION");
				return;
			}

			// For example, a database at 2053000 gets the I18N, SYNCHROBOOKS_2, KMK and FREEBOOKS
			// scripts, while one at 0 gets all fourteen.
			var migrationsToApply =
				_migrations.Where(x => x.Key >= _currentVersion && x.Key < CONF_DB_VERSION).ToList();

			if (migrationsToApply.Any())
			{
				foreach (var migration in migrationsToApply)
				{
					var sql = GetSql(app.ApplicationContext, migration.Value);
					LogService.LogEvent(Tag, $"UpgradeDb apply migration: {migration.Key} sql: {sql}");
					// An exception here leaves UpgradeDb before the version is written, so the
					// stored version stays at its old value.
					Config.Instance.Execute(sql);
				}
			}

			// True only when the SYNCHROBOOKS_2 script was among those run, which means the
			// starting version was 2056000 or lower.
			if (migrationsToApply.Any(migration => migration.Value == Resource.Raw.UpdateFromConfSynchrobooks2ToConfDbVersion))
			{
				Ralmetra.Mobile.IoC.IoCContainer.Instance.Resolve<Ralmetra.Mobile.Common.Comm.ISyncManager>().SetShowOnlyUnlimitedContentInCatalogueFlag();
			}

			// Reached only after every selected script has executed without throwing.
			Config.Instance.ConfigDbVersion = CONF_DB_VERSION;
		}

		/// <summary>
		/// Checks columns and one table added by successive releases, starting from the newest.
		/// Each missing item overwrites the result with an older marker, so the oldest missing item
		/// decides. For example, a schema lacking both user_brand and font_bold ends at
		/// CONF_DB_WORD_LIMITS. If everything exists, the result stays at CONF_DB_VERSION; an
		/// exception keeps the last value assigned.
		/// </summary>
		internal static int GetLegacyDbVersion()
		{
			LogService.LogEvent(Tag, "GetLegacyDbVersion started");
			var currentDbVersion = CONF_DB_VERSION;

			try
			{
				if (!Config.Instance.ColumnExists("Gui", "restore_from_trash_without_prompt"))
				{
					currentDbVersion = CONF_DB_FREEBOOKS;
				}

				if (!Config.Instance.ColumnExists("Config", "user_brand"))
				{
					currentDbVersion = CONF_DB_KMK;
				}

				if (!Config.Instance.ColumnExists("Gui", "show_only_unlimited_content_in_catalogue"))
				{
					currentDbVersion = CONF_DB_SYNCHROBOOKS_2;
				}

				if (!Config.Instance.ColumnExists("UnlimitedLog", "has_single_audio_access"))
				{
					currentDbVersion = CONF_DB_I18N;
				}

				if (!Config.Instance.ColumnExists("Config", "country"))
				{
					currentDbVersion = CONF_DB_SYNCHROBOOKS;
				}

				if (!Config.Instance.ColumnExists("UnlimitedLog", "has_audio_access"))
				{
					currentDbVersion = CONF_DB_AUDIO_SETTINGS;
				}

				if (!Config.Instance.tableExists("AudioConfig"))
				{
					currentDbVersion = CONF_DB_EXT_WORD_LIMITS;
				}

				if (!Config.Instance.ColumnExists("UnlimitedLog", "words_auto_purchase"))
				{
					currentDbVersion = CONF_DB_AUDIO_SETTINGS;
				}

				if (!Config.Instance.ColumnExists("Gui", "font_bold"))
				{
					currentDbVersion = CONF_DB_WORD_LIMITS;
				}

				if (!Config.Instance.ColumnExists("Config", "new_words_read"))
				{
					currentDbVersion = CONF_DB_PLAY;
				}

				if (!Config.Instance.ColumnExists("Config", "userdomain"))
				{
					currentDbVersion = CONF_DB_DEVICE_COUNT;
				}

				if (!Config.Instance.ColumnExists("UnlimitedLog", "recycles_left"))
				{
					currentDbVersion = CONF_DB_TRANSFER_METHOD;
				}

				if (!Config.Instance.ColumnExists("UnlimitedLog", "transfer_method"))
				{
					currentDbVersion = CONF_DB_UNLIMITED;
				}

				if (!Config.Instance.ColumnExists("Config", "last_run"))
				{
					currentDbVersion = CONF_DB_OLD_APP;
				}
			}
			catch (Exception ex)
			{
				LogService.LogEvent(Tag, "GetLegacyDbVersion " + ex.Message + Environment.NewLine + ex.StackTrace);
			}

			return currentDbVersion;
		}

		/// <summary>
		/// Re-runs the I18N script only for the has_single_audio_access column, and only when
		/// UnlimitedLog lacks it; any other column name does nothing.
		/// </summary>
		public static void ApplyMissingMigration(Context context ,string columnName)
		{
			LogService.LogEvent(Tag, $"ApplyMissingMigration started columnName={columnName}");
			if(columnName == "has_single_audio_access" && !Config.Instance.ColumnExists("UnlimitedLog", "has_single_audio_access"))
			{
				var sql = GetSql(context, Resource.Raw.UpdateFromConfI18nToConfDbVersion);
				Config.Instance.Execute(sql);
			}
		}
		#endregion
	}
}
