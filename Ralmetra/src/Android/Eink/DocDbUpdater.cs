/*
 * Upgrades the document database schema to DOC_DB_VERSION with raw SQL scripts stored as
 * resources. The scripts run against DocDb, but the version number is read from and written to
 * Config. NeedsUpgrade caches the detected version in a static field that UpgradeDb reuses.
 * Without a stored version, a column probe of DocDb estimates it. Each migration carries a flag,
 * and if any selected migration is flagged, the device is deactivated once all scripts have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Utils;

namespace Ralmetra.Android.Eink
{
	internal class DocDbUpdater : AbstractDbUpdater
	{
		#region Fields

		/// <summary>
		/// Version markers; DOC_DB_USER_RATING equals DOC_DB_VERSION, so it has no script of its
		/// own.
		/// </summary>
		private const int DOC_DB_OLD_APP = 0;
		private const int DOC_DB_UNLIMITED = 2000000;
		private const int DOC_DB_WORDS_COUNT = 2000900;
		private const int DOC_DB_WORD_LIMITS = 2002200;
		private const int DOC_DB_EXT_WORDS_COUNT = 2004400;
		private const int DOC_DB_SYNCHROBOOKS = 2006600;
		private const int DOC_DB_SYNCHROBOOKS_2 = 2008800;
		private const int DOC_DB_SYNCHROBOOKS_3 = 2009900;
		private const int DOC_DB_SYNCHROBOOKS_4 = 2011100;
		private const int DOC_DB_SYNCHROBOOKS_5 = 2012200;
		private const int DOC_DB_SYNCHROBOOKS_DETAIL = 2022200;
		private const int DOC_DB_IMPROVED_SYNC = 2059000;
		private const int DOC_DB_COLLECTIONS = 2060000;
		private const int DOC_DB_SYNC_TIME_OPT = 2060001;
		private const int DOC_DB_USER_RATING = 2063001;

		internal const int DOC_DB_VERSION = 2063001;

		/// <summary>
		/// Maps a version marker to its SQL script resource id and a flag that requests
		/// deactivation after the upgrade; only the OLD_APP and WORDS_COUNT entries set the flag.
		/// </summary>
		private readonly IReadOnlyDictionary<int, Tuple<int, bool>> _migrations;

		/// <summary>
		/// Static, so it is shared by all instances; it is null until NeedsUpgrade or UpgradeDb has
		/// filled it.
		/// </summary>
		private static int? _currentVersion;

		private static string Tag { get { return typeof(DocDbUpdater).ToString(); } }

		#endregion

		#region Constructor

		internal DocDbUpdater()
		{
			var migrations = new Dictionary<int, Tuple<int, bool>>
			{
				{ DOC_DB_OLD_APP, new Tuple<int,bool>(Resource.Raw.UpdateFromDocOldAppToDocDbVersion, true) },
				{ DOC_DB_UNLIMITED, new Tuple<int,bool>(Resource.Raw.UpdateFromDocUnlimitedToDocDbVersion, false) },
				{ DOC_DB_WORDS_COUNT, new Tuple<int,bool>(Resource.Raw.UpdateFromDocWordsCountToDocDbVersion, true) },
				{ DOC_DB_WORD_LIMITS, new Tuple<int,bool>(Resource.Raw.UpdateFromDocWordLimitsToDocDbVersion, false) },
				{ DOC_DB_EXT_WORDS_COUNT, new Tuple<int,bool>(Resource.Raw.UpdateFromDocExtWordsCountToDocDbVersion, false) },
				{ DOC_DB_SYNCHROBOOKS, new Tuple<int,bool>(Resource.Raw.UpdateFromDocKioskToDocDbVersion, false) },
				{ DOC_DB_SYNCHROBOOKS_2, new Tuple<int,bool>(Resource.Raw.UpdateFromDocSynchrobooksToDocDbVersion, false) },
				{ DOC_DB_SYNCHROBOOKS_3, new Tuple<int,bool>(Resource.Raw.UpdateFromDocSynchrobooks2ToDocDbVersion, false) },
				{ DOC_DB_SYNCHROBOOKS_4, new Tuple<int,bool>(Resource.Raw.UpdateFromDocSynchrobooks3ToDocDbVersion, false) },
				{ DOC_DB_SYNCHROBOOKS_5, new Tuple<int,bool>(Resource.Raw.UpdateFromDocSynchrobooks4ToDocDbVersion, false) },
				{ DOC_DB_SYNCHROBOOKS_DETAIL, new Tuple<int,bool>(Resource.Raw.UpdateFromDocSynchrobooks5ToDocDbVersion, false) },
				{ DOC_DB_IMPROVED_SYNC, new Tuple<int,bool>(Resource.Raw.UpdateFromDocImprovedSyncToDocDbVersion, false) },
				{ DOC_DB_COLLECTIONS, new Tuple<int,bool>(Resource.Raw.UpdateFromDocCollectionsToDocDbVersion, false) },
				{DOC_DB_SYNC_TIME_OPT, new Tuple<int, bool>(Resource.Raw.UpdateFromDocSyncTimeOptToDocDbVersion, false)}
			};

			_migrations = new System.Collections.ObjectModel.ReadOnlyDictionary<int, Tuple<int, bool>>(migrations);
		}

		#endregion

		#region Methods

		/// <summary>
		/// The version lives in the doc_db_version column of Config, not in DocDb. A missing
		/// column, a non-positive value or any exception falls back to GetLegacyDbVersion.
		/// </summary>
		internal static int GetCurrentDbVersion()
		{
			LogService.LogEvent(Tag, "GetCurrentDbVersion started");
			int? result;

			try
			{
				var dbVersion = Config.Instance.ColumnExists("Config", "doc_db_version") ? Config.Instance.DocDbVersion : -1;
				LogService.LogEvent(Tag, $"GetCurrentDbVersion is {dbVersion}");

				if (dbVersion > 0)
				{
					return (int)dbVersion;
				}
			}
			catch (Exception ex)
			{
				LogService.LogEvent(Tag, "GetCurrentDbVersion " + ex.Message + Environment.NewLine + ex.StackTrace);
			}

			result = GetLegacyDbVersion();
			LogService.LogEvent(Tag, $"GetCurrentDbVersion legacy version is {result}");
			return result.Value;
		}

		internal static bool NeedsUpgrade()
		{
			LogService.LogEvent(Tag, "NeedsUpgrade started");
			// Cached so that UpgradeDb does not read or probe again.
			_currentVersion = GetCurrentDbVersion();
			LogService.LogEvent(Tag, $"NeedsUpgrade currentVersion value acquired {_currentVersion}");
			return _currentVersion.Value < DOC_DB_VERSION;
		}

		internal void UpgradeDb(RalmetraApplication app)
		{
			LogService.LogEvent(Tag, "UpgradeDb started");

			if (!_currentVersion.HasValue)
			{
				_currentVersion = GetCurrentDbVersion();
				LogService.LogEvent(Tag, $"UpgradeDb currentVersion value acquired {_currentVersion}");
			}

			if (_currentVersion >= DOC_DB_VERSION)
			{
				LogService.LogEvent(Tag, $"UpgradeDb currentVersion {_currentVersion} >= {DOC_DB_VERSION} DOC_DB_VERSION");
				return;
			}

			// Selects every script keyed at or above the current version; for example, a database
			// at 2059000 gets the IMPROVED_SYNC, COLLECTIONS and SYNC_TIME_OPT scripts.
			var migrationsToApply =
				_migrations.Where(x => x.Key >= _currentVersion && x.Key < DOC_DB_VERSION).ToList();

			if (migrationsToApply.Any())
			{
				// Computed before any script runs. It is true only when the selection includes key
				// 0 or 2000900, that is, when the starting version is 2000900 or lower. For
				// example, a database at 2000000 selects the 2000900 entry and so triggers
				// deactivation, while one at 2002200 does not.
				var deactivationNeeded = migrationsToApply.Any(x => x.Value.Item2);

				foreach (var migration in migrationsToApply)
				{
					var sql = GetSql(app.ApplicationContext, migration.Value.Item1);
					LogService.LogEvent(Tag, $"UpgradeDb apply migration: {migration.Key} sql: {sql}");
					DocDb.Instance.Execute(sql);
				}

				if (deactivationNeeded)
				{
					LogService.LogEvent(Tag, "UpgradeDb deactivating");
					// Forced, so the check for downloaded books inside Deactivate is skipped.
					Deactivate(true);
				}
			}

			// Recorded in Config only after every script ran without throwing.
			Config.Instance.DocDbVersion = DOC_DB_VERSION;
		}

		/// <summary>
		/// Probes DocDb columns from the newest release to the oldest. Each missing column
		/// overwrites the result with an older marker, so the oldest missing column decides. For
		/// example, a schema lacking both cover_url and utc_offset ends at DOC_DB_WORD_LIMITS. With
		/// every column present the result stays at DOC_DB_VERSION, and an exception keeps the last
		/// value assigned.
		/// </summary>
		internal static int GetLegacyDbVersion()
		{
			LogService.LogEvent(Tag, "GetLegacyDbVersion started");
			var currentDbVersion = DOC_DB_VERSION;

			try
			{
				if (!DocDb.Instance.ColumnExists("Version", "last_modification_date"))
				{
					currentDbVersion = DOC_DB_SYNC_TIME_OPT;
				}

				if (!DocDb.Instance.ColumnExists("Version", "cover_url"))
				{
					currentDbVersion = DOC_DB_COLLECTIONS;
				}

				if (!DocDb.Instance.ColumnExists("Version", "last_trash_change"))
				{
					currentDbVersion = DOC_DB_IMPROVED_SYNC;
				}

				if (!DocDb.Instance.ColumnExists("Version", "last_local_pos"))
				{
					currentDbVersion = DOC_DB_SYNCHROBOOKS_DETAIL;
				}

				if (!DocDb.Instance.ColumnExists("Version", "linked_audiobook_ver_id"))
				{
					currentDbVersion = DOC_DB_SYNCHROBOOKS_5;
				}

				if (!DocDb.Instance.ColumnExists("TimeStats", "was_listen"))
				{
					currentDbVersion = DOC_DB_SYNCHROBOOKS_4;
				}

				if (!DocDb.Instance.ColumnExists("Version", "synced_audio_voice_name"))
				{
					currentDbVersion = DOC_DB_SYNCHROBOOKS_3;
				}

				if (!DocDb.Instance.ColumnExists("TimeStats", "is_audio"))
				{
					currentDbVersion = DOC_DB_SYNCHROBOOKS_2;
				}

				if (!DocDb.Instance.ColumnExists("Version", "audio_voice"))
				{
					currentDbVersion = DOC_DB_SYNCHROBOOKS;
				}

				if (!DocDb.Instance.ColumnExists("Version", "presentation_mode"))
				{
					currentDbVersion = DOC_DB_EXT_WORDS_COUNT;
				}

				if (!DocDb.Instance.ColumnExists("TimeStats", "utc_offset"))
				{
					currentDbVersion = DOC_DB_WORD_LIMITS;
				}

				if (!DocDb.Instance.ColumnExists("Version", "total_ralmetra_pages"))
				{
					currentDbVersion = DOC_DB_WORDS_COUNT;
				}

				if (!DocDb.Instance.ColumnExists("Version", "total_words_count"))
				{
					currentDbVersion = DOC_DB_UNLIMITED;
				}

				if (!DocDb.Instance.ColumnExists("Version", "is_unlimited"))
				{
					currentDbVersion = DOC_DB_OLD_APP;
				}
			}
			catch (Exception ex)
			{
				LogService.LogEvent(Tag, "GetLegacyDbVersion " + ex.Message + Environment.NewLine + ex.StackTrace);
			}

			return currentDbVersion;
		}

		/// <summary>
		/// Calls Misc.deactivate. Without force, it first returns early when the search finds no
		/// downloaded ebooks, with papers, manuals and platform extensions left out. Exceptions are
		/// logged and swallowed, so a failed deactivation does not stop UpgradeDb from recording
		/// the new version.
		/// </summary>
		private void Deactivate(bool force = false)
		{
			LogService.LogEvent(Tag, $"Deactivate started force={force}");

			try
			{
				if (!force)
				{
					var searchArgument = new SearchArgument
					{
						Order = ItemSortOrder.DATE_DOWNLOAD_DESC,
						AllowEbooks = true,
						AllowPapers = false,
						OnlyDownloaded = true,
						OmitManuals = true,
						OmitPlatformExtension = true
					};

					if (ItemSearch.TotalMatchingItems(searchArgument) == 0)
					{
						return;
					}
				}

				Misc.deactivate();
			}
			catch (Exception ex)
			{
				LogService.LogEvent(Tag, "Deactivate exception: " + ex.Message + Environment.NewLine + ex.StackTrace);
			}
			finally
			{
				LogService.LogEvent(Tag, "Deactivate finished");
			}
		}

		#endregion
	}
}
