/*
 * Keeps the application's settings in a SQLite database. Most settings are columns of one Config
 * row: getProperty and getPropertyNullable read them, updateProperty writes them, and each value
 * is cached in a field after its first read. One shared instance is created lazily by Instance and
 * Initialize, and the SqlDatabase base drives table creation, the first-run fill and the stepwise
 * migrations in UpdateDBSchema. The encrypted device id, guarded by devIdLock, decides activation
 * and login state and goes into the key used for unlimited records. The newest UnlimitedLog row,
 * cached in current under unlimitedLock, is turned into an access level by GetUnlimitedAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Reader.Db.Sql.Configuration;
using System.Security.Cryptography;
using Mono.Data.Sqlite;

namespace Ralmetra.Reader.Db.Sql
{
	public class SqlConfig : SqlDatabase, IConfig 
	{
		/// <summary>
		/// Both directories come from the native platform layer. init and fillDb fall back to
		/// relative paths when they are null or empty.
		/// </summary>
		public static string DATA_DIR { get { return Native.Platform.Instance.NativeLib.DatabaseDirectory; } }
		public static string FILE_DIR { get { return Native.Platform.Instance.NativeLib.FilesDirectory; } }
		/// <summary>
		/// Built over the shared KeyValueStore on first access and then reused. The getter takes no
		/// lock.
		/// </summary>
		public DebugSettings DebugSettings 
		{
			get 
			{
				if (_debugSettings == null)
				{
					_debugSettings = new SqlDebugSettings(KeyValueStore);
				}

				return _debugSettings;
			}
		}
		public SqlKeyValueStore KeyValueStore { get { return kvStore; } }

		/// <summary>
		/// Created by a field initializer, so it exists before the base constructor runs and before
		/// Initialize reads the component diffs from it.
		/// </summary>
		private readonly SqlKeyValueStore kvStore = new SqlKeyValueStore();
		private SqlDebugSettings _debugSettings;
		/// <summary>
		/// Guards the encrypted device id bytes, the cached activation flag and the credential
		/// writes in setupUsrData and changePassword.
		/// </summary>
		private readonly object devIdLock = new object();

			
		/// <summary>
		/// Applies, in ascending order, each migration step whose threshold is above fromVersion,
		/// so an old database passes through every later step. Example: fromVersion 19 runs the
		/// blocks for &lt; 20, &lt; 21, &lt; 23, both &lt; 24 blocks, &lt; 25 and &lt; 26. Each
		/// step has its own try/catch, so a failing step, such as adding a column that already
		/// exists, is only logged and the next step still runs.
		/// </summary>
		private void UpdateDBSchema(long fromVersion)
		{
			// Versions below 5 get the key/value tables ViewerConfig, TTSConfig and Account. The
			// ViewerConfig fill is a separate step and runs even when the create step threw.
			if (fromVersion < 5)
			{
				// Read before any step below, so CreateTable sees the tables that were present
				// when the migration started.
				List<string> tables = GetAllTables();
				Core.Utils.Diag.Log.Warning(this, "Updating Db schema from version {0} to {1}", instance.CoreVersion, 29);

				// add ViewerConfig table
				try
				{
					IDbCommand cmd = getCommand();
					cmd.CommandText = "create table ViewerConfig(\r\n\t                key varchar(20) NOT NULL PRIMARY KEY,\r\n\t                value varchar(20) DEFAULT NULL\r\n                );";

					cmd.ExecuteNonQuery();
					Core.Utils.Diag.Log.Warning(this, "Created ViewerConfig table");
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "Creating ViewerConfig table failed: {0} {1}", e.Message, e.StackTrace);
				}

				// fill ViewerConfig table
				try
				{
					IDbCommand cmd = getCommand();
					cmd.CommandText = Configuration.SqlViewerConfig.FillCommand;

					cmd.ExecuteNonQuery();
					Core.Utils.Diag.Log.Warning(this, "filled ViewerConfig table");
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "fillind ViewerConfig table failed: {0} {1}", e.Message, e.StackTrace);
				}

				// add TTSConfig table
				try
				{
					IDbCommand cmd = getCommand();
					cmd.CommandText = "create table TTSConfig(\n\t                key varchar(20) NOT NULL PRIMARY KEY,\n\t                value varchar(20) DEFAULT NULL\n                );";

					cmd.ExecuteNonQuery();
					Core.Utils.Diag.Log.Warning(this, "Created TTSConfig table");
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "Creating TTSConfig table failed: {0} {1}", e.Message, e.StackTrace);
				}

				// add Account table
				try
				{
					IDbCommand cmd = getCommand();
					// Unlike the two tables above, Account is created through CreateTable, which
					// gets the list of existing tables read at the start of this method.
					CreateTable(tables, cmd, "Account", "create table Account(\r\n                        key varchar(20) NOT NULL PRIMARY KEY,\r\n                        value varchar(20) DEFAULT NULL\r\n                    );");
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "Creating TTSConfig table failed: {0} {1}", e.Message, e.StackTrace);
				}
			}

			// The DEFAULT 0 is what lets SQLite add a NOT NULL column to a table that already has
			// rows.
			if (fromVersion < 6)
			{
				// add column Document.is_imported
				try
				{
					IDbCommand cmd = getCommand();
					string query = "alter table Document add column is_imported bit NOT NULL DEFAULT 0;";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding column is_imported: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 10)
			{
				// add column UnlimitedLog.packet_name
				try
				{
					IDbCommand cmd = getCommand();
					string query = "alter table UnlimitedLog add column packet_name nvarchar(500) null;";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding column packet_name: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 14)
			{
				// add column UnlimitedLog.transfer_method
				try
				{
					IDbCommand cmd = getCommand();
					string query = "alter table UnlimitedLog add column transfer_method nvarchar(100) null;";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding column transfer_method: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 17)
			{

				// add column config.userdomain
				try
				{
					IDbCommand cmd = getCommand();
					string query = "alter table Config add column userdomain varchar(255) NULL;";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding column userdomain: {0} {1}", e.Message, e.StackTrace);
				}

				// add column config.ralmetra_login
				try
				{
					IDbCommand cmd = getCommand();
					string query = "alter table Config add column ralmetra_login varchar(255) NULL;";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding column ralmetra_login: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 18)
			{
				// add unlimitd log recored count columns
				try
				{
					IDbCommand cmd = getCommand();
					// Several ALTER statements are sent as one command text, so this step is
					// logged as a single failure whichever statement fails.
					string query = "alter table UnlimitedLog add tablet_count int not null default 0;\r\n" +
						"                                    alter table UnlimitedLog add smartphone_count int not null default 0;\r\n" +
						"                                    alter table UnlimitedLog add eink_count int not null default 0;\r\n" +
						"                                    alter table UnlimitedLog add recycles_left int not null default 0;\r\n" +
						"                                    ";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding column userdomain: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 19)
			{
				try
				{
					IDbCommand cmd = getCommand();
					string query = "alter table UnlimitedLog add words_left int null;\r\n" +
					"                                    alter table UnlimitedLog add initial_words_limit int null;\r\n" +
					"                                    alter table UnlimitedLog add words_refill_count int not null default 0;\r\n" +
					"                                    alter table UnlimitedLog add seq_number bigint null;\r\n" +
					"                                    alter table UnlimitedLog add words_refill_price nvarchar(50) null;\r\n" +
					"                                    alter table UnlimitedLog add any_device_count int not null default 0;\r\n" +
					"                                    ";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding columns to UnlimitedLog: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 20)
			{
				try
				{
					IDbCommand cmd = getCommand();
					string query = "alter table Config add column new_words_read int not null default 0;";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding column new_words_read: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 21)
			{
				try
				{
					// One-off data migration: an activated user with a name and no external
					// accounts is treated as a Ralmetra login. The domain is set to match, so
					// RalmetraUserName no longer depends on the fallback.
					if (IsActivated && string.IsNullOrEmpty(RalmetraUserName) && !string.IsNullOrEmpty(UserName))
					{
						// A missing list, a list with no Accounts collection and an empty list all
						// count as having no external accounts.
						if (ExternalAccounts == null || ExternalAccounts.Accounts == null || ExternalAccounts.Accounts.Count == 0)
						{
							// The RalmetraUserName setter writes ralmetra_login and the
							// CurrentlyLoggedInDomain setter writes userdomain, both columns added
							// by the < 17 step.
							RalmetraUserName = UserName;
							CurrentlyLoggedInDomain = Core.Comm.Domain.Ralmetra;
						}
					}
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "updating legimiusername: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 23)
			{
				try
				{
					IDbCommand cmd = getCommand();
					string query = "alter table Config add column vendor_id varchar(255) NULL;";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding column vendor_id: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 24)
			{
				// add Audio Configuration table
				try
				{
					IDbCommand cmd = getCommand();
					cmd.CommandText = "create table AudioConfig(\n                    key varchar(20) NOT NULL PRIMARY KEY,\n                    value varchar(20) DEFAULT NULL\n                );";

					cmd.ExecuteNonQuery();
					Core.Utils.Diag.Log.Warning(this, "Created SqlAudioConfig table");
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "Creating SqlAudioConfig table failed: {0} {1}", e.Message, e.StackTrace);
				}

				// fill Audio Configuration table
				try
				{
					IDbCommand cmd = getCommand();
					cmd.CommandText = Configuration.SqlAudioConfig.FillCommand;

					cmd.ExecuteNonQuery();
					Core.Utils.Diag.Log.Warning(this, "filled SqlAudioConfig table");
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "fillind SqlAudioConfig table failed: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 24)
			{
				try
				{
					IDbCommand cmd = getCommand();
					string query = "alter table UnlimitedLog add words_auto_purchase bit not null default 1;";
					cmd.CommandText = query;
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					Core.Utils.Diag.Log.Warning(this, "adding columns to UnlimitedLog: {0} {1}", e.Message, e.StackTrace);
				}
			}

			if (fromVersion < 25)
			{
				// The later steps are kept in SQL script files, which ExecuteScript runs by path.
				ExecuteScript(@"Scripts/conf_lgm_patch_2.20.sql");
			}

			if (fromVersion < 26)
			{
				ExecuteScript(@"Scripts/dbpatch_conf9.sql");
			}

			// Goes through the CoreVersion setter, so when 29 is above the stored value
			// onVersionUpgrade fires before the value is saved. A freshly created database already
			// starts at 29, so it needs none of the steps above.
			CoreVersion = 29;
		}

		/// <summary>
		/// Creates the shared instance on first access. The lock object is the CONF_PATH constant,
		/// so every caller locks on the same string.
		/// </summary>
		public static SqlConfig Instance
		{
			get
			{
				lock (CONF_PATH)
				{
					if (instance == null)
					{
						Initialize();
					}
					return instance;
				}
			}
		}

		/// <summary>
		/// Always replaces instance, then restores the two PassProvider diff values that
		/// FixDeviceCode and deactivate save as Base64 strings. A null stored string gives null.
		/// Calling it again opens a new SqlConfig over the same file.
		/// </summary>
		public static void Initialize()
		{
			instance = init();

			string componentOneDiff = instance.KeyValueStore.GetString("ComponentOneDiff");
			Encrypted.PassProvider.instance.ComponentOneDiff = componentOneDiff != null ? Convert.FromBase64String(componentOneDiff) : null;
			string componentTwoDiff = instance.KeyValueStore.GetString("ComponentTwoDiff");
			Encrypted.PassProvider.instance.ComponentTwoDiff = componentTwoDiff != null ? Convert.FromBase64String(componentTwoDiff) : null;
		}

		/// <summary>
		/// Example: with DATA_DIR '/data/db' the path becomes '/data/db/conf.db3'. With no DATA_DIR
		/// it stays the bare file name.
		/// </summary>
		private static SqlConfig init()
		{
			string path = CONF_PATH;
			if (!string.IsNullOrEmpty(DATA_DIR))
			{
				path = Path.Combine(DATA_DIR, path);
			}

			return new SqlConfig(path);
		}

		public const string CONF_PATH = "conf.db3";

			
    	/// <summary>
    	/// Set only by Initialize. updateProperty and getProperty run their commands through
    	/// Instance, not this, so on any SqlConfig they go to the shared instance's database.
    	/// </summary>
    	protected internal static SqlConfig     instance = null;

		
		public int pageHeight = 600;				// zmierzona w trakcie działania aplikacji wysokość obszaru roboczego w aplikacji

		/// <summary>
		/// startTime is this run's start in UTC. lastStartup holds the previous run's last_run
		/// value, or null when none was stored or reading failed.
		/// </summary>
		private DateTime						startTime;
		private DateTime? 						lastStartup;

		/// <summary>
		/// Field initializers such as guiConf and kvStore run before the base constructor, so
		/// guiConf is ready when wallConf is built from it. UpdateStartupDate must come after
		/// startTime is set, because it writes startTime as the new last_run.
		/// </summary>
		protected SqlConfig(string path)
			:base(path)
		{
			this.path = path;

			wallConf		= new Configuration.SqlWallConfigInfo(guiConf);

			startTime = DateTime.Now.ToUniversalTime();

			UpdateStartupDate();
			
		}

		/// <summary>
		/// Reads the previous last_run before overwriting it with this run's start;
		/// GetUnlimitedAccess later compares that previous value with the clock. The value read
		/// back is marked as UTC with its ticks unchanged, since startTime was stored in UTC. Any
		/// exception, including one thrown by the update after the read, leaves lastStartup null.
		/// </summary>
		private void UpdateStartupDate()
		{
			using (IDbCommand cmd = getCommand(true))
			{
				try
				{
					cmd.CommandText = "SELECT last_run from Config;";
					lastStartup = getValueNullable<DateTime>(cmd.ExecuteScalar());

					if (lastStartup.HasValue)
					{
						lastStartup = new DateTime(lastStartup.Value.Ticks, DateTimeKind.Utc);
					}

					cmd.CommandText = "UPDATE Config Set last_run = :lr";
					cmd.Parameters.Add(getParameter(":lr", startTime));
					cmd.ExecuteNonQuery();
				}
				catch
				{
					lastStartup = null;
				}
			}
		}

		/// <summary>
		/// Cached activation flag, null until computed. FixDeviceCode and
		/// CheckCryptographicIntegrity reset it to null; setupUsrData and RestoreDeviceId set it
		/// directly.
		/// </summary>
		private bool? isActivated;
		public bool IsActivated
		{
			get
			{
				lock (devIdLock)
				{
					if (isActivated == null)
					{
						// DeviceId is -1 both when no id is stored and when decryption or parsing
						// fails, so both cases count as not activated.
						isActivated = DeviceId == -1 ? false : true;
					}

					return (bool)isActivated;
				}
			}
		}
			
		/// <summary>
		/// True when no device id is stored or when the stored one decrypts and parses; false on a
		/// cryptographic or format failure.
		/// </summary>
		public bool IsDeviceIdValidOrEmpty
		{
			get
			{
				long devid = -1;
				return TryGetDeviceId(out devid);
			}
		}

		private int? localHttpPort;
		public int LocalHttpPort
		{
			get
			{
				if (localHttpPort == null)
				{
					// getProperty throws when the column is NULL. The cache field then stays null,
					// so the next read queries the database again.
					localHttpPort = getProperty<int>("local_http_port");
				}

				return (int)localHttpPort;
			}
			set
			{
				// The local port must lie in 1024..65535, so 8080 passes and 80 throws. The cache
				// changes only after the database write has succeeded.
				if (value < 1024 || value > 65535)
				{
					throw new Exception("Only values from range <1024, 65535> are allowed");
				}

				updateProperty("local_http_port", value);
				localHttpPort = value;
			}
		}

		public int? CataloguePort
		{
			get;
			set;
		}

		public string CatalogueHost
		{
			get;
			set;
		}
	
		private int? coreServerPort;
		public int CoreServerPort
		{
			get
			{
				if (coreServerPort == null)
				{
					coreServerPort = getProperty<int>("server_core_port");
				}

				return (int)coreServerPort;
			}
			set
			{
				// Unlike LocalHttpPort, any port from 1 upward is accepted here.
				if (value > 65535 || value < 1)
				{
					throw new Exception("Only values from range <1, 65535> are allowed");
				}

				updateProperty("server_core_port", value);
				coreServerPort = value;
			}
		}

		private int? updaterServerPort;
		public int UpdaterServerPort
		{
			get
			{
				if (updaterServerPort == null)
				{
					updaterServerPort = getProperty<int>("server_updater_port");
				}

				return (int)updaterServerPort;
			}
			set
			{
				if (value > 65535 || value < 1)
				{
					throw new Exception("Only values from range <1, 65535> are allowed");
				}

				updateProperty("server_updater_port", value);
				updaterServerPort = value;
			}
		}

		/// <summary>
		/// Kept only in memory and starts as true; nothing here stores it in Config.
		/// </summary>
		public bool UseSSL
		{
			get
			{
				return useSsl;
			}
			set
			{
				useSsl = value;
			}
		}

		private bool useSsl = true;

		private string serverAddress;
		public string ServerAddress
		{
			get
			{
				if (serverAddress == null)
				{
					serverAddress = getProperty<string>("server_address");
				}

				return serverAddress;
			}
			set
			{
				updateProperty("server_address", value);
				serverAddress = value;
			}
		}

		private long? coreVersion;

		/// <summary>
		/// Last update version of DATABASE
		/// </summary>
		public long CoreVersion
		{
			get
			{
				if (coreVersion == null)
				{
					coreVersion = getProperty<long>("core_version");
				}

				return (long)coreVersion;
			}
			set
			{
				if (value < 0)
				{
					throw new Exception("Only values >= 0 are allowed");
				}

				// Reading CoreVersion first fills coreVersion from the database, which is why
				// coreVersion.Value below cannot be null. The upgrade hook runs only when the
				// version goes up, for example 26 to 29, and runs before the new value is written.
				if (value > CoreVersion)
				{
					onVersionUpgrade(coreVersion.Value, value);
				}


				updateProperty("core_version", value);
				coreVersion = value;
			}
		}

		private long? updaterVersion;
		public long UpdaterVersion
		{
			get
			{
				if (updaterVersion == null)
				{
					updaterVersion = getProperty<long>("updater_version");
				}

				return (long)updaterVersion;
			}
			set
			{
				if (value < 0)
				{
					throw new Exception("Only values >= 0 are allowed");
				}

				updateProperty("updater_version", value);
				updaterVersion = value;
			}
		}

		private long? _configDbVersion;
		/// <summary>
		/// Only a non-null value is cached, so while the column is NULL every read queries the
		/// database again. The setter accepts null and stores NULL.
		/// </summary>
		public long? ConfigDbVersion
		{
			get
			{
				if (_configDbVersion != null)
				{
					return new long?(_configDbVersion.Value);
				}
				
				_configDbVersion = getPropertyNullable<long>("config_db_version");
				return _configDbVersion;
			}
			set
			{
				updateProperty<long?>("config_db_version", value, true);
				_configDbVersion = value;
			}
		}

		private long? _docDbVersion;
		public long? DocDbVersion
		{
			get
			{
				if (_docDbVersion != null)
				{
					return new long?(_docDbVersion.Value);
				}

				_docDbVersion = getPropertyNullable<long>("doc_db_version");
				return _docDbVersion;
			}
			set
			{
				updateProperty<long?>("doc_db_version", value, true);
				_docDbVersion = value;
			}
		}

		private DateTime? lastSync;
		public DateTime? LastSync
		{
			get
			{
				if (lastSync != null)
				{
					return new DateTime?(lastSync.Value);
				}
				lastSync = getPropertyNullable<DateTime>("last_sync");
				
				return lastSync;
			}
			set
			{
				if (value != null)
				{
					// Compares raw ticks with the local DateTime.Now, so any value whose ticks lie
					// after the local clock throws.
					if (value.Value.Ticks > DateTime.Now.Ticks)
					{
						throw new Exception("Cannot set last update time to future");
					}
				}
				updateProperty<DateTime?>("last_sync", value, true);
				lastSync = value;
			}
		}

		/// <summary>
		/// UserName has a private setter and changes only through setupUsrData.
		/// </summary>
		private volatile string username;
		public string UserName
		{
			get
			{
				if (username == null)
				{
					username = getProperty<string>("username");
				}
				return username;
			}
			private set
			{
				updateProperty("username", value);
				username = value;
			}
		}

		/// <summary>
		/// Holds the encrypted bytes of the password column. The plain text is never cached; each
		/// read decrypts the bytes again with the PassProvider init values.
		/// </summary>
		private volatile byte[] passBuf;
		public string Password
		{
			get
			{
				if (passBuf == null)
				{
					// Read errors are swallowed, so a failed query makes the getter return null
					// and try again on the next call.
					try
					{
						IDbCommand cmd = getCommand();
						cmd.CommandText = string.Format(SELECT_QUERY_FORMAT, "password");
						object o = cmd.ExecuteScalar();

						if (o != null && o != DBNull.Value)
						{
							passBuf = (byte[])o;
						}
					}
					catch
					{
					}
				}

				if (passBuf == null)
				{
					return null;
				}

				return Encoding.UTF8.GetString(DecryptingStream.Decrypt(
					passBuf,
					Encrypted.PassProvider.InitPassOne,
					Encrypted.PassProvider.InitPassTwo));
			}
			private set
			{
				byte[] buf = null;
				// Null or empty input stores NULL rather than an encrypted empty string, so
				// reading it back gives null.
				if (!string.IsNullOrEmpty(value))
				{
					buf = EncryptingStream.EncryptString(
						value.ToString(),
						Encrypted.PassProvider.InitPassOne,
						Encrypted.PassProvider.InitPassTwo);
				}
				updateProperty("password", buf, true);
				passBuf = buf;
			}
		}
		
		private string _userBrand;
		public string UserBrand
		{
			get
			{
				// The ?? assignment caches only non-null values, so a NULL user_brand is queried
				// again on each read.
				return _userBrand ?? (_userBrand = getProperty<string>("user_brand", true));
			}
			set
			{
				updateProperty<string>("user_brand", value, true);
				_userBrand = value;
			}
		}

		/// <summary>
		/// Encrypted device id bytes as stored in device_id, or null when none has been loaded.
		/// Code in this class reads and sets it under devIdLock, through RawDeviceId.
		/// </summary>
		private byte[] deviceId;

		/// <summary>
		/// Checks that the stored device id decrypts with the default key values. When there is
		/// nothing to check (no database file, no user name or no stored id) the result is true.
		/// </summary>
		public bool IsCryptOk()
		{
			lock (devIdLock)
			{
				if (!Config.DatabaseFileExists)
				{
					return true;
				}

				if (string.IsNullOrEmpty(UserName))
				{
					return true;
				}

				RawDeviceId(false);
				if (deviceId == null)
				{
					return true;
				}

				try
				{
					DecryptingStream.DecryptString(deviceId, Encrypted.PassProvider.InitDevIdOne, Encrypted.PassProvider.InitDevIdTwo);
					return true;
				}
				catch (CryptographicException)
				{
					return false;
				}
				catch (FormatException)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Tries the key derived from the device code for code in place of InitDevIdOne. Also true
		/// when no device id is stored.
		/// </summary>
		public bool CanCryptWithCode(string code)
		{
			lock (devIdLock)
			{
				RawDeviceId(false);
				if (deviceId == null)
				{
					return true;
				}
				try
				{
					byte[] componentTwo = Encrypted.PassProvider.DeriveComponentTwo(Native.Platform.Instance.NativeLib.GetDeviceCode(code));
					DecryptingStream.DecryptString(deviceId, componentTwo, Encrypted.PassProvider.InitDevIdTwo);
					return true;
				}
				catch (CryptographicException)
				{
					return false;
				}
				catch (FormatException)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Moves the stored device id to the default key. It decrypts the id with the key derived
		/// from code, encrypts the same text with the InitDevIdOne/InitDevIdTwo pair and writes it
		/// back, so later TryGetDeviceId calls can read it. Returns false, with the database
		/// unchanged, when nothing is stored or the code does not decrypt it.
		/// </summary>
		public bool RestoreDeviceId(string code)
		{
			lock (devIdLock)
			{
				RawDeviceId(false);
				if (deviceId == null)
				{
					return false;
				}
				try
				{
					byte[] componentTwo = Encrypted.PassProvider.DeriveComponentTwo(Native.Platform.Instance.NativeLib.GetDeviceCode(code));
					string deviceIdText = DecryptingStream.DecryptString(deviceId, componentTwo, Encrypted.PassProvider.InitDevIdTwo);
					byte[] buf = EncryptingStream.EncryptString(deviceIdText, Encrypted.PassProvider.InitDevIdOne, Encrypted.PassProvider.InitDevIdTwo);
					updateProperty("device_id", buf, true);
					deviceId = buf;
					isActivated = buf == null ? false : true;
					return true;
				}
				catch (CryptographicException)
				{
					return false;
				}
				catch (FormatException)
				{
					return false;
				}
			}
		}


		/// <summary>
		/// Builds the restore service with the code-derived second component placed between the two
		/// PassProvider init values. It takes no lock and reads or writes no configuration value.
		/// </summary>
		public Mobile.Common.Sync.IPublicationRestoreService PublicationRestoreService(string code)
		{
			byte[] cTwo = Encrypted.PassProvider.DeriveComponentTwo(Native.Platform.Instance.NativeLib.GetDeviceCode(code));

			return Mobile.IoC.IoCContainer.Instance.Resolve<Mobile.Common.Sync.IPublicationRestoreService>(
				new Mobile.IoC.Parameter("componentOne", Encrypted.PassProvider.InitOne),
				new Mobile.IoC.Parameter("componentTwo", cTwo),
				new Mobile.IoC.Parameter("componentThree", Encrypted.PassProvider.InitTwo),
				new Mobile.IoC.Parameter("path", Encrypted.KeyStore.DEFAULT_PATH)
				);
		}

		/// <summary>
		/// -1 when no id is stored and also when the stored one cannot be decrypted or parsed.
		/// TryGetDeviceId tells these cases apart.
		/// </summary>
		public long DeviceId
		{
			get
			{
				long devid = -1;
				TryGetDeviceId(out devid);

				return devid;
			}
		}

		/// <summary>
		/// Returns true with devid -1 when nothing is stored, true with the parsed id on success,
		/// and false with -1 when decryption or parsing fails. forceRead queries the database
		/// again, but a NULL column keeps the bytes already cached. Example: decrypted text '1234'
		/// gives devid 1234 and true; text 'abc' throws FormatException and gives false.
		/// </summary>
		public bool TryGetDeviceId(out long devid, bool forceRead = false)
		{
			devid = -1;
			lock (devIdLock)
			{
				RawDeviceId(forceRead);
				if (deviceId == null)
				{
					return true;
				}
				try
				{
					string devIdText = DecryptingStream.DecryptString(deviceId, Encrypted.PassProvider.InitDevIdOne, Encrypted.PassProvider.InitDevIdTwo);
					devid = long.Parse(devIdText);
					return true;
				}
				catch (CryptographicException)
				{
					return false;
				}
				catch (FormatException)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Lets PassProvider adjust its components for the old activation code, then saves both
		/// resulting diffs as Base64 so Initialize can restore them on the next start. Null diffs
		/// are saved as null.
		/// </summary>
		public void FixDeviceCode(string oldActivationCode)
		{
			Encrypted.PassProvider.instance.FixDeviceCode(oldActivationCode);
			byte[] componentOneDiff = Encrypted.PassProvider.instance.ComponentOneDiff;
			byte[] componentTwoDiff = Encrypted.PassProvider.instance.ComponentTwoDiff;
			kvStore.SetString("ComponentOneDiff", componentOneDiff != null ? Convert.ToBase64String(componentOneDiff) : null, true);
			kvStore.SetString("ComponentTwoDiff", componentTwoDiff != null ? Convert.ToBase64String(componentTwoDiff) : null, true);

			isActivated = null; //for reset caching
		}

		/// <summary>
		/// The flags below share one pattern: each is read from KeyValueStore on first access and
		/// then served from its nullable field. The setter writes the store first and the field
		/// second.
		/// </summary>
		private bool? wasBookshelvesTutorialDialogShown;
		public bool WasBookshelvesTutorialDialogShown
		{
			get
			{
				if (wasBookshelvesTutorialDialogShown == null)
				{
					wasBookshelvesTutorialDialogShown = KeyValueStore.GetBool("was_bookshelves_tutorial_dialog_shown");
				}

				return (bool)wasBookshelvesTutorialDialogShown;

			}
			set
			{
				KeyValueStore.SetBool("was_bookshelves_tutorial_dialog_shown", value);
				wasBookshelvesTutorialDialogShown = value;
			}
		}

		private bool? _wasUserRatingTutorialDialogShown;
		public bool WasUserRatingTutorialDialogShown
		{
			get
			{
				if (_wasUserRatingTutorialDialogShown == null)
				{
					_wasUserRatingTutorialDialogShown = KeyValueStore.GetBool("was_user_rating_tutorial_dialog_shown");
				}

				return (bool)_wasUserRatingTutorialDialogShown;

			}
			set
			{
				KeyValueStore.SetBool("was_user_rating_tutorial_dialog_shown", value);
				_wasUserRatingTutorialDialogShown = value;
			}
		}

		private bool? wasWelcomeDialogShown;
		public bool WasWelcomeDialogShown
		{
			get
			{
				if (wasWelcomeDialogShown == null)
				{
					wasWelcomeDialogShown = KeyValueStore.GetBool("was_welcome_dialog_shown");
				}

				return (bool)wasWelcomeDialogShown;
			}
			set
			{
				KeyValueStore.SetBool("was_welcome_dialog_shown", value);
				wasWelcomeDialogShown = value;
			}
		}

		private bool? wasAudiobookDialogShown;
		public bool WasAudiobookDialogShown
		{
			get
			{
				if (wasAudiobookDialogShown == null)
				{
					wasAudiobookDialogShown = KeyValueStore.GetBool("was_audiobook_dialog_shown");
				}

				return (bool)wasAudiobookDialogShown;
			}
			set
			{
				KeyValueStore.SetBool("was_audiobook_dialog_shown", value);
				wasAudiobookDialogShown = value;
			}
		}

		private bool? wasUpdateToAudiobooksFinished;
		public bool WasUpdateToAudiobooksFinished
		{
			get
			{
				if (wasUpdateToAudiobooksFinished == null)
				{
					wasUpdateToAudiobooksFinished = KeyValueStore.GetBool("was_update_to_audiobooks_finished");
				}

				return (bool)wasUpdateToAudiobooksFinished;
			}
			set
			{
				KeyValueStore.SetBool("was_update_to_audiobooks_finished", value);
				wasUpdateToAudiobooksFinished = value;
			}
		}

		/// <summary>
		/// Always returns false; it reads no setting.
		/// </summary>
		public bool CanAudioOptionsBeShown()
		{
			return false;
		}

		/// <summary>
		/// Kept only in memory, so it is empty again after each start.
		/// </summary>
		public string PushRegistrationId
		{
			get;
			set;
		}

		public bool HasPushRegistrationId
		{
			get
			{
				return string.IsNullOrEmpty(PushRegistrationId) == false;
			}
		}

		private bool? _trashedAudiobooksWasRemoved;
		public bool TrashedAudiobooksWasRemoved
		{
			get
			{
				if (_trashedAudiobooksWasRemoved == null)
				{
					_trashedAudiobooksWasRemoved = KeyValueStore.GetBool("trashed_audiobooks_was_removed");
				}

				return (bool)_trashedAudiobooksWasRemoved;
			}
			set
			{
				KeyValueStore.SetBool("trashed_audiobooks_was_removed", value);
				_trashedAudiobooksWasRemoved = value;
			}
		}

		private bool? _wasApplicationUpdated;
		public bool WasApplicationUpdated
		{
			get
			{
				if (_wasApplicationUpdated == null)
				{
					_wasApplicationUpdated = KeyValueStore.GetBool("was_application_updated");
				}

				return (bool)_wasApplicationUpdated;
			}
			set
			{
				KeyValueStore.SetBool("was_application_updated", value);
				_wasApplicationUpdated = value;
			}
		}
		
		/// <summary>
		/// Loads the encrypted id from device_id when nothing is cached or forceRead is set. Query
		/// errors and NULL values are ignored, so the bytes cached before, possibly null, are
		/// returned. The method takes no lock itself; its callers in this class hold devIdLock.
		/// </summary>
		public byte[] RawDeviceId(bool forceRead = false)
		{
			if (deviceId == null || forceRead)
			{
				try
				{
					object o = GetDeviceIdFromDb();

					if (o != null && o != DBNull.Value)
					{
						deviceId = (byte[])o;
					}

				}
				catch
				{
				}
			}

			return deviceId;
		}

		/// <summary>
		/// Uses and disposes its own command and hands back the raw scalar, which may be null or
		/// DBNull.
		/// </summary>
		private object GetDeviceIdFromDb()
		{
			using (IDbCommand cmd = getCommand())
			{
				cmd.CommandText = string.Format(SELECT_QUERY_FORMAT, "device_id");
				return cmd.ExecuteScalar();
			}
		}


		/// <summary>
		/// Returns true when device_id is NULL. Otherwise it clears the cached activation flag and
		/// reports whether decryption gives text that parses as a long; a CryptographicException
		/// gives false.
		/// </summary>
		public bool CheckCryptographicIntegrity()
		{
			lock (devIdLock)
			{
				object o = GetDeviceIdFromDb();

				if (o == null || o == DBNull.Value)
				{
					return true;
				}
				
				isActivated = null; //for reset caching
				bool result = false;
				try
				{
					long dummy;
					result = long.TryParse(DecryptingStream.DecryptString(deviceId, Encrypted.PassProvider.InitDevIdOne, Encrypted.PassProvider.InitDevIdTwo), out dummy);
				}
				catch (CryptographicException)
				{
					result = false;
				}

				return result;
			}
		}

		// -1 => user no connect to server just set data
		// -2 => delete user account            
		public bool setupUsrData(long id, string name, string pass, Core.Comm.Domain domain = Core.Comm.Domain.Ralmetra)
		{
			// While the device is not activated, every call writes name, password, domain and
			// device id. Once it is activated, only id -1 does, which is how deactivate resets an
			// activated install. Other ids still update the external accounts but return false.
			// Example: when activated, id 77 with a non-zero domain saves the account, leaves
			// device_id unchanged and returns false.
			lock (devIdLock)
			{
				bool doUpdate = true;
				if (IsActivated)
				{
					doUpdate = id == -1;
				}

				if (doUpdate)
				{
					UserName = name;
					Password = pass;
					CurrentlyLoggedInDomain = domain;
				}

				byte[] buf = null;
				// Only real ids are encrypted into buf. For -1 and -2 buf stays null, so when
				// doUpdate is set device_id is cleared.
				if (id != -1 && id != -2)
				{
					buf = EncryptingStream.EncryptString(id.ToString(), Encrypted.PassProvider.InitDevIdOne, Encrypted.PassProvider.InitDevIdTwo);

					// A domain other than 0 records the credentials as an external account for
					// that domain, either adding a new one or overwriting the existing one. Domain
					// 0 records the login as the Ralmetra user name.
					if (domain != 0)
					{
						var list = ExternalAccounts;

						// The first account with a matching domain is reused, and pass is stored
						// as its AuthToken.
						var account = list.Accounts.Where(a => a.Domain == domain).FirstOrDefault();
						if (account == null)
						{
							account = new ExternalAccount(name, domain, pass);
							list.Accounts.Add(account);
						}
						else
						{
							account.Username = name;
							account.AuthToken = pass;
						}

						list.Save();
					}
					else
					{
						// Reads the UserName property, which holds name only when doUpdate wrote
						// it above; otherwise it is the user name stored earlier.
						RalmetraUserName = UserName;
					}
				}
				else if (id == -1)
				{
					//reset as first
					ExternalAccounts.DeleteAll();
				}
				else if (id == -2)
				{
					// Removes the account for this domain if there is one; Save runs only when
					// something was removed.
					var list = ExternalAccounts;
					var account = list.Accounts.Where(a => a.Domain == domain).FirstOrDefault();

					if (account != null)
					{
						list.Accounts.Remove(account);
						list.Save();
					}
				}

				// device_id and the activation flag change only after the account lists have been
				// updated. The forced re-read returns false when the bytes just written fail to
				// decrypt and parse.
				if (doUpdate)
				{
					updateProperty("device_id", buf, true);
					deviceId = buf;
					isActivated = buf == null ? false : true;

					long dummy;
					return TryGetDeviceId(out dummy, true);
				}

				return false;
			}
		}

		public void changePassword(string newPass)
		{
			lock (devIdLock)
			{
				Password = newPass;
			}

			// Password is saved under devIdLock. The matching external-account token is updated
			// only when the current domain is not Ralmetra.
			if (CurrentlyLoggedInDomain != Core.Comm.Domain.Ralmetra)
			{
				var account = ExternalAccounts.Accounts.Where(a => a.Domain == CurrentlyLoggedInDomain).FirstOrDefault();
				if (account != null)
				{
					account.AuthToken = newPass;
					ExternalAccounts.Save();
				}
			}
		}

		private string docFolder;
		/// <summary>
		/// The folder properties share one pattern: the Config column is read once and cached, and
		/// a set writes the column and then the cache. A NULL column makes getProperty throw.
		/// </summary>
		public string DocumentFolder
		{
			get
			{
				if (docFolder == null)
				{
					docFolder = getProperty<string>("document_folder");
				}

				return docFolder;
			}
			set
			{
				updateProperty("document_folder", value);
				docFolder = value;
			}
		}

		private string pluginFolder;
		public string PluginFolder
		{
			get
			{
				if (pluginFolder == null)
				{
					pluginFolder = getProperty<string>("plugin_folder");
				}

				return pluginFolder;
			}
			set
			{
				updateProperty("plugin_folder", value);
				pluginFolder = value;
			}
		}

		private string pluginResFolder;
		public string PluginResourceFolder
		{
			get
			{
				if (pluginResFolder == null)
				{
					pluginResFolder = getProperty<string>("plugin_res_folder");
				}

				return pluginResFolder;
			}
			set
			{
				updateProperty("plugin_res_folder", value);
				pluginResFolder = value;
			}
		}

		private string tempFolder;
		public string TempFolder
		{
			get
			{
				if (tempFolder == null)
				{
					tempFolder = getProperty<string>("temp_folder");
				}

				return tempFolder;
			}
			set
			{
				updateProperty("temp_folder", value);
				tempFolder = value;
			}
		}

		/// <summary>
		/// Each settings section is created by a field initializer and the same object is returned
		/// for this instance's whole lifetime.
		/// </summary>
		private readonly SqlGuiConfigInfo guiConf = new SqlGuiConfigInfo();

		public Db.Configuration.IGuiConfigInfo GuiSettings { get { return guiConf; } }

		/// <summary>
		/// Served from VersionInfo.Notepad, not from this database.
		/// </summary>
		public Db.Documents.DocumentInfo NotepadDocument { get { return Db.Documents.VersionInfo.Notepad.Document; } }

		private readonly Db.UserItems.IUserItemSettings notesCfg = new SqlUserItemSettings();

		public Db.UserItems.IUserItemSettings NotesSettings { get { return notesCfg; } }

		/// <summary>
		/// readonly but assigned in the constructor, because it is built from guiConf.
		/// </summary>
		private readonly Db.Configuration.AbstractWallConfigInfo wallConf;

		public Db.Configuration.AbstractWallConfigInfo WallSettings { get { return wallConf; } }

		private readonly Db.Configuration.AbstractCatalogueLanFilter catFilters = new SqlCatalogueLanFilter();

		public Db.Configuration.AbstractCatalogueLanFilter CatalogueFilters { get { return catFilters; } }

		private readonly SqlViewerConfig viewerConf = new SqlViewerConfig();
		public Db.Configuration.IViewerConfig ViewerSettings { get { return viewerConf; } }

		private readonly SqlAudioConfig audioConf = new SqlAudioConfig();
		public Db.Configuration.IAudioConfig AudioSettings { get { return audioConf; } }

		private readonly SqlTTSConfig ttsConf = new SqlTTSConfig();
		public Db.Configuration.ITTSSettings TTSSettings { get { return ttsConf; } }

		private readonly SqlSyncSettings syncSettings = new SqlSyncSettings();
		public Db.Configuration.ISyncSettings SyncSettings { get { return syncSettings; } }

		private readonly SqlAccountInfo accountInfo = new SqlAccountInfo();
		public Db.Configuration.IAccountInfo AccountData { get { return accountInfo; } }

		private long? currDiscUsage;

		public long CurrentDiscUsage
		{
			get
			{
				if (currDiscUsage == null)
				{
					currDiscUsage = getProperty<long>("current_disc_usage");
				}

				return (long)currDiscUsage;
			}
			set
			{
				if (value < 0)
				{
					throw new Exception("Only values >= 0 are allowed");
				}

				updateProperty("current_disc_usage", value);
				currDiscUsage = value;
			}
		}

		/// <summary>
		/// A NULL or unreadable column makes getProperty throw, which is caught and gives null.
		/// null is not cached, so the next read tries again.
		/// </summary>
		private int? maxSynStats;
		public int? MaxSynStatsSaved
		{
			get
			{
				if (maxSynStats == null)
				{
					try
					{
						maxSynStats = getProperty<int>("max_syn_stats_saved");

					}
					catch
					{
						maxSynStats = null;
					}
				}

				return maxSynStats;
			}
			set
			{
				// null passes this check, because a lifted null < 0 is false. But updateProperty
				// is called without nullAllowed and throws, so MaxSynStatsSaved cannot be set to
				// null.
				if (value < 0)
				{
					throw new Exception("Only values >= 0 are allowed for MaxSynStatsSaved");
				}

				updateProperty<int?>("max_syn_stats_saved", value);
				maxSynStats = value;
			}
		}

		/// <summary>
		/// {0} is a column name formatted straight into the SQL, while the value is bound as :val.
		/// The UPDATE has no WHERE, so it changes every Config row; fillDb creates exactly one.
		/// </summary>
		private const string UPDATE_QUERY_FORMAT = "UPDATE Config SET {0} = :val;";
		private const string SELECT_QUERY_FORMAT = "SELECT {0} FROM Config";

		private int? maxPaperAge;
		/// <summary>
		/// Stored values of 0 or below are reported as null. Setter example: 5 stores 5, 0 stores
		/// NULL and -1 throws.
		/// </summary>
		public int? MaxPaperAge
		{
			get
			{
				if (maxPaperAge == null)
				{
					maxPaperAge = getPropertyNullable<int>("max_paper_age");
				}

				if (maxPaperAge != null && maxPaperAge <= 0)
				{
					maxPaperAge = null;
				}

				return maxPaperAge;
			}
			set
			{
				if (value < 0)
				{
					throw new Exception("Only values >= 0 are allowed for MaxPaperAge");
				}

				int? toSave = value == null || value > 0 ? value : null;

				updateProperty<int?>("max_paper_age", toSave, true);
				maxPaperAge = toSave;
			}
		}

		private bool? autoUpdate;
		public bool AutoUpdate
		{
			get
			{
				if (autoUpdate == null)
				{
					autoUpdate = getProperty<bool>("auto_update");
				}

				return (bool)autoUpdate;
			}
			set
			{
				updateProperty("auto_update", value);
				autoUpdate = value;
			}
		}

		private string lanLocale;
		public string LanLocale
		{
			get
			{
				if (lanLocale == null)
				{
					lanLocale = getProperty<string>("lan_locale");
				}

				return lanLocale;
			}
			set
			{
				updateProperty("lan_locale", value);
				lanLocale = value;
			}
		}

		private string country;
		public string Country
		{
			get
			{
				if (country == null)
				{
					// Unlike most columns, country may be NULL and then reads as null. That null
					// is not cached, so each read queries the database again.
					country = getProperty<string>("country", true);
				}

				return country;
			}
			set
			{
				updateProperty<string>("country", value, true);
				country = value;
			}
		}

		private bool? askOnExit;
		public bool AskOnExit
		{
			get
			{
				if (askOnExit == null)
				{
					askOnExit = getProperty<bool>("ask_on_exit");
				}

				return (bool)askOnExit;
			}
			set
			{
				updateProperty("ask_on_exit", value);
				askOnExit = value;
			}
		}

		private int? wifiTimeout;
		public int WifiTimeout
		{
			get
			{
				if (wifiTimeout == null)
				{
					wifiTimeout = getProperty<int>("auto_wifi_timeout");
				}

				return (int)wifiTimeout;
			}
			set
			{
				updateProperty("auto_wifi_timeout", value);
				wifiTimeout = value;
			}
		}

		/// <summary>
		/// noBrowserAuth, PageHeight, NoAutoWifi and AutoLoadPlugins live only in memory and are
		/// never written to Config.
		/// </summary>
		bool noBrowserAuth = false;
		public int PageHeight
		{
			get { return pageHeight; }
			set { pageHeight = value; }
		}

		/// <summary>
		/// Delegates to the global log. An empty or null name turns file logging off; any other
		/// name turns it on if it is off.
		/// </summary>
		public string LogFilename
		{
			get { return Core.Utils.Diag.Log.LogFilename; }
			set
			{
				Core.Utils.Diag.Log.LogFilename = value;
				if (string.IsNullOrEmpty(value))
				{
					Core.Utils.Diag.Log.LogToFile = false;
				}
				else if (!Core.Utils.Diag.Log.LogToFile)
				{
					Core.Utils.Diag.Log.LogToFile = true;
				}
			}
		}

		public bool NoBrowserAuth
		{
			get { return noBrowserAuth; }
			set { noBrowserAuth = value; }
		}
        
		public bool NoAutoWifi { get; set; }
		public bool AutoLoadPlugins { get; set; }

		/// <summary>
		/// Writes one Config column through the shared Instance. null is rejected unless
		/// nullAllowed is true.
		/// </summary>
		private void updateProperty<T>(string name, T val, bool nullAllowed = false)
		{
			if (!nullAllowed && val == null)
			{
				throw new Exception("property " + name + " cannot be set to null");
			}

			using (IDbCommand cmd = Instance.getCommand())
			{
				cmd.CommandText = string.Format(UPDATE_QUERY_FORMAT, name);
				cmd.Parameters.Add(Instance.getParameter(":val", val));
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Reads one column of the Config row. A NULL value, or no row at all, throws a plain
		/// Exception unless allowNull is set; allowNull returns default(T) instead, such as null
		/// for string or 0 for int.
		/// </summary>
		private T getProperty<T>(string name, bool allowNull = false)
		{
			using (IDbCommand cmd = Instance.getCommand())
			{
				cmd.CommandText = string.Format(SELECT_QUERY_FORMAT, name);

				object retVal = cmd.ExecuteScalar();

				if (retVal == DBNull.Value || retVal == null)
				{
					if (allowNull)
					{
						return default(T);
					}
					else
					{
						throw new Exception("null");
					}
				}

				return getValue<T>(retVal);
			}
		}

		/// <summary>
		/// Variant for value types: NULL or no row gives null instead of throwing.
		/// </summary>
		private T? getPropertyNullable<T>(string name) where T : struct
		{
			IDbCommand cmd = Instance.getCommand();
			cmd.CommandText = string.Format(SELECT_QUERY_FORMAT, name);
			object retVal = cmd.ExecuteScalar();

			if (retVal == DBNull.Value || retVal == null)
			{
				return null;
			}
			else
			{
				return getValueNullable<T>(retVal);
			}
		}

        /// <summary>
        /// Create and map dataBase to project
        /// </summary>
		protected override void createDb()
		{
			// Config already has every column the migrations add, and updater_version and
			// core_version default to 29, the version UpdateDBSchema ends on. The tables list is
			// read once, before any table is created, and every CreateTable call shares it.
			List<string> tables = GetAllTables();
			IDbCommand cmd = getCommand();

			Core.Utils.Diag.Log.Verbose(this, "creating CONFIG tables");

			CreateTable(tables, cmd, "Config",
				"CREATE TABLE  Config(\r\n                document_folder varchar(255) NOT NULL,\r\n                last_sync datetime DEFAULT NULL,\r\n                last_updater_check datetime,\r\n                current_disc_usage bigint NOT NULL DEFAULT 0,\r\n                pending_update int NOT NULL DEFAULT 0,\r\n                plugin_folder varchar(255) NOT NULL,\r\n                plugin_res_folder varchar(255) NOT NULL,\r\n                server_address varchar(255) NOT NULL,\r\n                server_updater_port int NOT NULL DEFAULT 8000,\r\n                server_core_port int NOT NULL DEFAULT 8000,\r\n                local_http_port int NOT NULL DEFAULT 9090,\r\n                updater_check_period datetime,\r\n                updater_version bigint NOT NULL DEFAULT " + 29 + ",\r\n                username varchar(255) NOT NULL,\r\n                password varbinary(255) DEFAULT NULL,\r\n                vendor_id varchar(255) DEFAULT NULL,\r\n                core_version bigint NOT NULL DEFAULT " + 29 + ",\r\n                temp_folder varchar(255) NOT NULL,\r\n                device_id varbinary(32) DEFAULT NULL,\r\n                max_syn_stats_saved int DEFAULT 30,\r\n                auto_update bit NOT NULL DEFAULT 1, lan_locale varchar(5) NOT NULL default 'pl',max_paper_age int DEFAULT NULL,\r\n                ask_on_exit bit NOT NULL DEFAULT 1,\r\n                auto_wifi_timeout int NOT NULL DEFAULT 3,\r\n                last_run datetime default null,\r\n                userdomain varchar(255) NULL,\r\n                ralmetra_login varchar(255) NULL,\r\n                new_words_read int not null default 0,\r\n                country varchar(5) DEFAULT NULL,\r\n                config_db_version bigint DEFAULT NULL,\r\n                doc_db_version bigint DEFAULT NULL,\r\n                user_brand varchar(255) NULL);"
			);

			// Used as the default of Gui.font_size.
			int devSize = 20;

			CreateTable(tables, cmd, "Gui",
				"CREATE TABLE Gui(\r\n                    font_size int NOT NULL DEFAULT " + devSize + ",\r\n                    font_name varchar(32) NOT NULL,\r\n                    font_bold bit NOT NULL DEFAULT 0,\r\n                    shelf_view int NOT NULL DEFAULT 1,\r\n                    books_view int NOT NULL DEFAULT 1,\r\n                    papers_view int NOT NULL DEFAULT 1,\r\n                    papers_issue_view int NOT NULL DEFAULT 1,\r\n                    apps_view int NOT NULL DEFAULT 1,\r\n                    search_view int NOT NULL DEFAULT 1,\r\n                    recent_view int NOT NULL DEFAULT 1,\r\n                    books_sort int NOT NULL DEFAULT 0,\r\n                    papers_sort int NOT NULL DEFAULT 0,\r\n                    papers_issue_sort int NOT NULL DEFAULT 8192,\r\n                    apps_sort int NOT NULL DEFAULT 0,\r\n                    search_sort int NOT NULL DEFAULT 0,\r\n                    shelves_sort int NOT NULL DEFAULT 0,\r\n                    startup_redirect varchar(50) NOT NULL DEFAULT '/!home',\r\n                    sync_redirect varchar(50) NOT NULL DEFAULT '/nomenu-page.html?slave=wall',\r\n                    wall_blog bit NOT NULL DEFAULT 0,\r\n                    wall_latest bit NOT NULL DEFAULT 0,\r\n                    wall_promo bit NOT NULL DEFAULT 0,\r\n                    wall_recent bit NOT NULL DEFAULT 1,\r\n                    wall_important bit NOT NULL DEFAULT 0,\r\n                    wall_recommended bit NOT NULL DEFAULT 0,\r\n                    clipboard_visible bit NOT NULL DEFAULT 1,\r\n                    show_only_unlimited_content_in_catalogue bit DEFAULT NULL,\r\n                    restore_from_trash_without_prompt bit NOT NULL DEFAULT 0\r\n                );"
			);

			CreateTable(tables, cmd, "Note_Conf",
				"CREATE TABLE Note_Conf(\r\n                    note_sort int NOT NULL DEFAULT 4,\r\n                    bookmark_sort int NOT NULL DEFAULT 4,\r\n                    quote_sort int NOT NULL DEFAULT 4\r\n                );"
			);

			CreateTable(tables, cmd, "Sync_Settings",
				"CREATE TABLE Sync_Settings(\r\n                    key varchar(10) NOT NULL PRIMARY KEY,\r\n                    value varchar(4) NOT NULL\r\n                );"
			);

			CreateTable(tables, cmd, "Catalogue_Lan",
				"CREATE TABLE Catalogue_Lan(\r\n                    id int not null,\r\n                    locale varchar(10) not null unique,\r\n                    selected bit not null\r\n                );"
			);

			// create ViewerConfig table
			CreateTable(tables, cmd, "ViewerConfig",
				"create table ViewerConfig(\r\n\t                key varchar(20) NOT NULL PRIMARY KEY,\r\n\t                value varchar(20) DEFAULT NULL\r\n                );");


			// create AudioConfig table
			CreateTable(tables, cmd, "AudioConfig",
				"create table AudioConfig(\n                    key varchar(20) NOT NULL PRIMARY KEY,\n                    value varchar(20) DEFAULT NULL\n                );");
			// create TTSConfig table
			CreateTable(tables, cmd, "TTSConfig",
				"create table TTSConfig(\n\t                key varchar(20) NOT NULL PRIMARY KEY,\n\t                value varchar(20) DEFAULT NULL\n                );");

			CreateTable(tables, cmd, "KVStore",
				"create table KVStore(\r\n\t                key varchar(100) NOT NULL PRIMARY KEY,\r\n\t                value varchar(100) DEFAULT NULL\r\n                );");

			CreateTable(tables, cmd, "Account",
				"create table Account(\r\n                    key varchar(20) NOT NULL PRIMARY KEY,\r\n                    value varchar(20) DEFAULT NULL\r\n                );");

			CreateTable(tables, cmd, "UnlimitedLog",
				"\r\ncreate table UnlimitedLog (\r\n\tid INTEGER primary key,\r\n\tlocal_ts \tbigint not null,\r\n\tserver_ts bigint not null,\r\n\tseconds_left bigint not null,\r\n\tcurr_state int not null,\r\n\terr_code int not null default 0,\r\n\terr_msg ntext null,\r\n\thash varchar(100) not null,\r\n    packet_name nvarchar(500) null,\r\n    transfer_method nvarchar(100) null,\r\n    tablet_count int not null default 0,\r\n    smartphone_count int not null default 0,\r\n    eink_count int not null default 0,\r\n    recycles_left int not null default 0,\r\n    words_left int null,\r\n    initial_words_limit int null,\r\n    words_refill_count int not null default 0,\r\n    seq_number bigint null,\r\n    words_refill_price nvarchar(50) null,\r\n    any_device_count int not null default 0,\r\n    words_auto_purchase bit not null default 1,\r\n    has_audio_access bit not null default 0,\r\n    has_single_audio_access bit not null default 0,\r\n    is_library bit not null default 0\r\n);\r\n"
			);
		}

		/// <summary>
		/// Writes all first-run rows in one batched command. Config gets one row with the folder
		/// paths, an empty user name and a NULL device_id, so the install starts as not activated.
		/// Gui, Note_Conf, Sync_Settings, Catalogue_Lan and the viewer and audio config tables get
		/// their default rows.
		/// </summary>
		protected override void fillDb()
		{
			Core.Utils.Diag.Log.Verbose(this, "filling CONFIG tables");

			IDbCommand cmd = getCommand();

			string tempDir = "temp";
			string tempDir2 = "temp";
			string docDir = "docs";

			if (!string.IsNullOrEmpty(FILE_DIR))
			{
				docDir = Path.Combine(Path.GetFullPath(FILE_DIR), docDir);
				tempDir = Path.Combine(Path.GetFullPath(FILE_DIR), tempDir);
				tempDir2 = Path.Combine(Path.GetFullPath(FILE_DIR), tempDir2);
			}

			// The paths are embedded as SQL string literals, so single quotes are doubled: a
			// folder a'b becomes a''b in the statement.
			docDir = docDir.Replace("'", "''");
			tempDir = tempDir.Replace("'", "''");
			tempDir2 = tempDir2.Replace("'", "''");

			StringBuilder b = new StringBuilder(
				"INSERT INTO Config(\r\n                document_folder,\r\n                last_updater_check ,\r\n                plugin_folder,\r\n                plugin_res_folder,\r\n                username,\r\n                temp_folder,\r\n                device_id,\r\n                server_address,\r\n                server_updater_port,\r\n                server_core_port,\r\n                auto_update\r\n                )\r\n              VALUES(\r\n                '" + docDir + "',\r\n                NULL,\r\n                '" + tempDir + "',\r\n                '" + docDir + "/plugin_resources/',\r\n                '',\r\n                '" + tempDir2 + "',\r\n                NULL," + string.Format("'{0}',{1},{2},", "sync.books.example", 8000, 8000) + " 1\r\n            );\r\n            "
			);

			b.Append("INSERT INTO Gui (font_name)\r\n                        VALUES('Droid Serif');");

			b.Append("INSERT INTO Note_Conf (note_sort)\r\n                        VALUES (4);");

			int autoFlag = 1;

			// Placeholders 0 to 4 get the literal '1'. Placeholders 5 to 8 get placeholder 9,
			// which is autoFlag, also 1.
			b.AppendFormat("INSERT INTO Sync_Settings(key, value)\r\n                        VALUES ('{0}', '1');\r\n                        INSERT INTO Sync_Settings(key, value)\r\n                        VALUES ('{1}', '1');\r\n                        INSERT INTO Sync_Settings(key, value)\r\n                        VALUES ('{2}', '1');\r\n                        INSERT INTO Sync_Settings(key, value)\r\n                        VALUES ('{3}', '1');\r\n                        INSERT INTO Sync_Settings(key, value)\r\n                        VALUES ('{4}', '1');\r\n                        INSERT INTO Sync_Settings(key, value)\r\n                        VALUES ('{5}', '{9}');\r\n                        INSERT INTO Sync_Settings(key, value)\r\n                        VALUES ('{6}', '{9}');\r\n                        INSERT INTO Sync_Settings(key, value)\r\n                        VALUES ('{7}', '{9}');\r\n                        INSERT INTO Sync_Settings(key, value)\r\n                        VALUES ('{8}', '{9}');",
												 "meta",
												 "shelves",
												 "time",
												 "face",
												 "auto",
												 "lazy-epub",
												 "lazy-audio",
												 "lazy-mobi",
												 "lazy-pdf", autoFlag);

			b.Append("INSERT INTO Catalogue_Lan(id, locale, selected)\r\n                        VALUES (1, 'pl', 1);\r\n                        INSERT INTO Catalogue_Lan(id, locale, selected)\r\n                        VALUES (2, 'en', 0);\r\n                        INSERT INTO Catalogue_Lan(id, locale, selected)\r\n                        VALUES (3, 'fr', 0);\r\n                        INSERT INTO Catalogue_Lan(id, locale, selected)\r\n                        VALUES (4, 'de', 0);\r\n                        INSERT INTO Catalogue_Lan(id, locale, selected)\r\n                        VALUES (5, 'ru', 0);\r\n                        INSERT INTO Catalogue_Lan(id, locale, selected)\r\n                        VALUES (6, 'es', 0);\r\n                        INSERT INTO Catalogue_Lan(id, locale, selected)\r\n                        VALUES (7, 'nl', 0);\r\n                ");

			// fill ViewerConfig table
			b.Append(Configuration.SqlViewerConfig.FillCommand);
			//fill Audio Configuration table
			b.Append(Configuration.SqlAudioConfig.FillCommand);
			

			cmd.CommandText = b.ToString();

			cmd.ExecuteNonQuery();

			Core.Utils.Diag.Log.Verbose(this, "filling CONFIG tables DONE");
		}

		/// <summary>
		/// Test if db tables are empty when we run application first time
		/// </summary>
		/// <returns></returns>
		protected override bool checkFirstRun()
		{
			IDbCommand cmd = getCommand();
			cmd.CommandText = "SELECT COUNT(*) FROM Config";

			// A first run is detected by the Config table having zero rows.
			return SqlDatabase.getValue<int>(cmd.ExecuteScalar()) == 0;
		}

		public void save(Db.Configuration.ConfigurationObject info)
		{
			info.save();
		}

		/// <summary>
		/// Empties only Config, Gui and Note_Conf; the key/value and log tables keep their rows.
		/// </summary>
		protected override void clearDb()
		{
			clearTable("Config");
			clearTable("Gui");
			clearTable("Note_Conf");
		}

		/// <summary>
		/// Called from the CoreVersion setter before the new version is saved. It sets the flag
		/// that makes the document database insert its default data, then deletes the marker files
		/// in folders that hold EPUBs.
		/// </summary>
		private void onVersionUpgrade(long fromVersion, long toVersion)
		{
			Core.Utils.Diag.Log.Warning(this, "on version update trigger; from = {0}, to = {1}", fromVersion, toVersion);
			SqlDocDb.ShouldInsertDefaultData = true;
			ClearEpubMarkers();
		}

		/// <summary>
		/// Visits only the direct subdirectories of DocumentFolder, and only those holding at least
		/// one .epub file; files in the folder itself are left alone. A missing folder returns at
		/// once.
		/// </summary>
		public void ClearEpubMarkers()
		{
			if (!Directory.Exists(DocumentFolder))
			{
				return;
			}

			foreach (string dir in Directory.GetDirectories(DocumentFolder))
			{
				Core.Utils.Diag.Log.Verbose(this, "checking directory {0}", dir);
				FileInfo[] files = new DirectoryInfo(dir).GetFiles("*.epub");
				if (files == null || files.Length == 0)
				{
					Core.Utils.Diag.Log.Verbose(this, "{0} contains no epubs", dir);
				}
				else
				{
					ClearEpubMarkers(dir);
				}
			}
		}

		/// <summary>
		/// Deletes every file in dir except those with extension .epub, .jpg or .zip and the file
		/// named idx. The extension test is case-sensitive, so a .JPG file is deleted. An exception
		/// ends the loop and is logged, so the remaining files stay in place.
		/// </summary>
		public void ClearEpubMarkers(string dir)
		{
			try
			{
				Array.ForEach(new DirectoryInfo(dir).GetFiles(), fi =>
				{
					if (fi.Exists && fi.Extension != ".epub" && fi.Extension != ".jpg" && fi.Extension != ".zip" && fi.Name != "idx")
					{
						Core.Utils.Diag.Log.Verbose(this, "removing {0}", fi.FullName);
						fi.Delete();
					}
				}
				);
			}
			catch (Exception e)
			{
				Core.Utils.Diag.Log.Warning(this, "failed to remove epub markers: {0}", e);
			}

		}

		/// <summary>
		/// setupUsrData(-1) always does its update, so it clears the credentials, the device id and
		/// the external accounts even when the device is activated. The PassProvider diffs are then
		/// set to null and those nulls saved, so the next Initialize restores nothing.
		/// </summary>
		public void deactivate()
		{
			setupUsrData(-1, string.Empty, string.Empty);
			LastSync = null;
			accountInfo.clearCache();

			Encrypted.PassProvider.instance.ComponentOneDiff = null;
			Encrypted.PassProvider.instance.ComponentTwoDiff = null;

			byte[] componentOneDiff = Encrypted.PassProvider.instance.ComponentOneDiff;
			byte[] componentTwoDiff = Encrypted.PassProvider.instance.ComponentTwoDiff;
			kvStore.SetString("ComponentOneDiff", componentOneDiff != null ? Convert.ToBase64String(componentOneDiff) : null, true);
			kvStore.SetString("ComponentTwoDiff", componentTwoDiff != null ? Convert.ToBase64String(componentTwoDiff) : null, true);

			RalmetraUserName = null;

			try
			{
				using (IDbCommand cmd = getCommand())
				{
					// Failures here are only logged; the in-memory state below is reset in any
					// case.
					cmd.CommandText = "DELETE FROM Account; DELETE FROM TtsConfig; DELETE FROM UnlimitedLog";
					cmd.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				Core.Utils.Diag.Log.Warning(this, "failed to clear config: {0}", e);
			}

			// Swaps the cached unlimited record for a dummy. GetCurrent returns a cached record
			// without checking the table, so without this it would keep serving the record whose
			// rows were just deleted.
			lock(unlimitedLock)
			{
				current = CreateDefault();
			}
		}

		public DateTime? LastRunUtc
		{
			get { return lastStartup; }
		}

		public DateTime CurrentStartTimeUtc 
		{
			get { return startTime; }
		}

		/// <summary>
		/// Public entry point that takes unlimitedLock around GetCurrent.
		/// </summary>
		public Db.Configuration.AbstractUnlimitedInfo GetCurrentUnlimitedState()
		{
			lock(unlimitedLock)
			{
				return GetCurrent();
			}
		}

        /// <summary>
        /// The caller must hold unlimitedLock. Returns the cached record if there is one. Otherwise
        /// it builds one from the newest UnlimitedLog row by server_ts, using the current device-id
        /// and user-name key, or makes a dummy when the table is empty. The result is cached either
        /// way, so a later change of device id or user name does not reload it.
        /// </summary>
        private Configuration.SqlUnlimitedInfo GetCurrent()
		{
            if (current != null)
            {
                return current;
            }

            using (IDbCommand cmd = getCommand())
            {
                cmd.CommandText = "SELECT * FROM UnlimitedLog Order by server_ts desc";
                using (IDataReader r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        current = new Configuration.SqlUnlimitedInfo(r, GetUnlimitedHmacKey());
                        return current;
                    }
                }
                current = CreateDefault();
            }
            return current;
		}

		/// <summary>
		/// The dummy has state NONE and IsDummyInstance set, which makes UpdateUnlimitedState start
		/// a new record instead of updating this one.
		/// </summary>
		private Configuration.SqlUnlimitedInfo CreateDefault()
		{
			return new Configuration.SqlUnlimitedInfo(GetUnlimitedHmacKey()) { IsDummyInstance = true, State = Core.Comm.Packets.Responses.Unlimited.UnlimitedState.NONE };
		}

		/// <summary>
		/// Merges the server response into a record and saves it while holding unlimitedLock. A
		/// change of state, or a dummy current record, starts a new record. In that case the old
		/// log rows are trimmed after the lock is released, and the account update follows.
		/// Example: a move from FULL to ACTIVE invalidates the old record's hash and saves a new
		/// one.
		/// </summary>
		public void UpdateUnlimitedState(Core.Comm.Packets.Responses.Unlimited.AbstractUnlimitedResponse resp)
		{
			bool resetLogs = false;
			lock (unlimitedLock)
			{
				var cur = GetCurrent();

				if (cur.IsDummyInstance || cur.State != resp.State)
				{
					if (!cur.IsDummyInstance)
					{
						cur.InvalidateHash();
					}

					cur = new Configuration.SqlUnlimitedInfo(GetUnlimitedHmacKey());
					resetLogs = true;
				}

				// A local sequence number above the server's is only logged; a higher server
				// number resets the unreported word count. The NewWordsToReport setter takes
				// unlimitedLock again, which C# allows on the same thread, and checks the previous
				// record, which is still the one cached.
				if (cur.SequenceNumber != null)
				{
					if (cur.SequenceNumber.Value > resp.SequenceNumber)
					{
						Core.Utils.Diag.Log.Warning(this, "local seq number > received from server");
					}
					else if (cur.SequenceNumber.Value < resp.SequenceNumber)
					{
						NewWordsToReport = 0;
					}
				}

				cur.ErrorCode = resp.ErrorCode;
				cur.LocalTimestampUtc = DateTime.Now.ToUniversalTime();
				cur.SecondsTillExpiration = resp.SecondsTillStateExpires;
				cur.ServerErrorMessage = resp.ServerMessage;
				cur.ServerTimestampUtc = resp.ServerTimestampUtc;
				cur.State = resp.State;
				cur.PacketName = resp.UnlimitedPacketName;
				cur.TransferMethod = resp.UnlimitedTransferMethod;
				cur.MaxEinkCount = resp.MaxAllowedEinks;
				cur.MaxSmartphoneCount = resp.MaxAllowedSmartphones;
				cur.MaxTabletCount = resp.MaxAllowedTablets;
				cur.RecyclesLeft = resp.UnlimitedRecyclesLeft;
				cur.WordsLeft = resp.WordsLeft;
				cur.PurchaseWordLimit = resp.WordsPurchaseLimit;
				cur.AdditionalPurchaseCount = resp.WordsRefillInCurrentCycle;
				cur.SequenceNumber = resp.SequenceNumber;
				cur.WordsRefillPriceFormatted = resp.WordsRefillPriceFormatted;
				cur.MaxDeviceCount = resp.MaxDeviceCount;
				cur.WordAutoPurchase = resp.CanAutoPurchaseWords;
				cur.CanAccessAudio = resp.HasAudio;
				cur.CanAccessSingleAudiobook = resp.HasSingleAudio;
				cur.IsLibrary = resp.IsLibrary;
				// Save stores cur before it becomes the cached current record.
				cur.Save();
				current = cur;

				Ralmetra.Reader.Db.Config.Instance.UserBrand = resp.Brand;
			}

			if (resetLogs)
			{
				RemoveOldLogEntries();
			}

			UpdateAccountsInfo(resp);
		}

		/// <summary>
		/// A null name in the response keeps the stored one. Each domain in the response that has
		/// no local account is added with an empty user name and token and saved at once, so
		/// IsLoggedInDomain then counts it. Existing accounts, and accounts missing from the
		/// response, are left unchanged.
		/// </summary>
		private void UpdateAccountsInfo (Core.Comm.Packets.Responses.Unlimited.AbstractUnlimitedResponse resp)
		{
			RalmetraUserName = resp.RalmetraUserName ?? RalmetraUserName;
			if (resp.ExternalAccounts == null || resp.ExternalAccounts.Length == 0)
			{
				return;
			}

			foreach (var account in resp.ExternalAccounts)
			{
				if (ExternalAccounts.Accounts.Where(a => a.Domain == account).FirstOrDefault() == null)
				{
					ExternalAccounts.Accounts.Add(new ExternalAccount { Domain = account, AuthToken = string.Empty, Username = string.Empty });
					ExternalAccounts.Save();
				}
			}
		}

		/// <summary>
		/// Keeps at most MAX_UNLIMITED_BACKLOG rows and drops those with the oldest server_ts.
		/// Example: 13 rows give diff 3; the three oldest ids, say 4, 7 and 9, build 'DELETE FROM
		/// UnlimitedLog where id in (4, 7, 9)' once the trailing ', ' is cut.
		/// </summary>
		private void RemoveOldLogEntries()
		{
			using (IDbCommand cmd = getCommand(true))
			{
				cmd.CommandText = "SELECT Count(*) from UnlimitedLog";
				int diff = SqlDatabase.getValue<int>(cmd.ExecuteScalar()) - MAX_UNLIMITED_BACKLOG;

				if (diff <= 0)
				{
					return;
				}

				cmd.CommandText = "SELECT id from UnlimitedLog order by server_ts asc limit " + diff;

				List<int> toErase = new List<int>();
				using (IDataReader r = cmd.ExecuteReader())
				{
					while (r.Read())
					{
						toErase.Add(SqlDatabase.getValue<int>(r[0]));
					}
				}

				StringBuilder sb = new StringBuilder();

				sb.Append("DELETE FROM UnlimitedLog where id in (");

				foreach (int n in toErase)
				{
					sb.AppendFormat("{0}, ", n);
				}

				sb.Remove(sb.Length - 2, 2);
				sb.Append(")");

				cmd.CommandText = sb.ToString();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The key is the UTF-8 bytes of the device id followed by the user name: id 42 and user
		/// name 'u1' give the bytes of '42u1', and without activation the id part is '-1'. Changing
		/// either value changes the key for records built after that.
		/// </summary>
		private byte[] GetUnlimitedHmacKey()
		{
			return Encoding.UTF8.GetBytes(DeviceId.ToString() + UserName);
		}

		/// <summary>
		/// Maps the cached record to an access level. NONE, EXPIRED and OVERLIMIT give NONE and
		/// CONDRO gives DOWNLOAD_ONLY, with no hash or clock check. Every other state must pass
		/// IsValid and then the clock checks below.
		/// </summary>
		public UnlimitedAccess GetUnlimitedAccess()
		{
			UnlimitedAccess access = UnlimitedAccess.NONE;

			lock (unlimitedLock)
			{
				Configuration.SqlUnlimitedInfo state = GetCurrent();

				switch (state.State)
				{
					case Core.Comm.Packets.Responses.Unlimited.UnlimitedState.NONE:
					case Core.Comm.Packets.Responses.Unlimited.UnlimitedState.EXPIRED:
					case Core.Comm.Packets.Responses.Unlimited.UnlimitedState.OVERLIMIT:
						access = UnlimitedAccess.NONE;
						break;
					case Core.Comm.Packets.Responses.Unlimited.UnlimitedState.CONDRO:
						access = UnlimitedAccess.DOWNLOAD_ONLY;
						break;
					default:
						DateTime curr = DateTime.Now;
						if (!state.IsValid())
						{
							Core.Utils.Diag.Log.Warning(this, "hash check failed for last unlimited record");
							access = UnlimitedAccess.NEED_SYNC;
						}
						else 
						{ 
							DateTime currUtc = curr.ToUniversalTime();
							DateTime localExp = state.LocalExpirationTime;
							// Once the local expiry has passed, only ACTIVE gets a grace window of
							// MAX_TIME_WITHOUT_SYNC. Example: expired 2 days ago gives READ_ONLY,
							// 8 days ago gives NEED_SYNC. LIMITED drops to DOWNLOAD_ONLY and any
							// other state to NONE.
							if (localExp.Ticks < currUtc.Ticks)
							{
								Core.Utils.Diag.Log.Warning(this, "local expiration expired: {0} < {1}, state={2}", localExp, currUtc, state.State);

								if (state.State != Core.Comm.Packets.Responses.Unlimited.UnlimitedState.ACTIVE)
								{
									access = state.State == Core.Comm.Packets.Responses.Unlimited.UnlimitedState.LIMITED ? UnlimitedAccess.DOWNLOAD_ONLY : UnlimitedAccess.NONE;
								}
								else if (currUtc.Ticks < localExp.Add(MAX_TIME_WITHOUT_SYNC).Ticks)
								{
									access = UnlimitedAccess.READ_ONLY;
								}
								else
								{
									access = UnlimitedAccess.NEED_SYNC;
								}
							}
							else if (state.LocalTimestampUtc.Ticks >= currUtc.Ticks)
							{
								// A saved update time that is not earlier than now, or, in the
								// next branch, a previous start that is not earlier than now,
								// forces NEED_SYNC.
								Core.Utils.Diag.Log.Warning(this, "last saved unlimited update is from {0}, current local time is {1}", state.LocalTimestampUtc, currUtc);
								access = UnlimitedAccess.NEED_SYNC;
							}
							else if (LastRunUtc != null && LastRunUtc.Value.Ticks >= currUtc.Ticks)
							{
								Core.Utils.Diag.Log.Warning(this, "app was previously run on {0}, current local time is {1}", LastRunUtc.Value, currUtc);
								access = UnlimitedAccess.NEED_SYNC;
							}
							else
							{
								// Inside the valid window only FULL gives FULL; ACTIVE, LIMITED
								// and any other remaining state give READ_ONLY.
								access = state.State == Core.Comm.Packets.Responses.Unlimited.UnlimitedState.FULL ? UnlimitedAccess.FULL : UnlimitedAccess.READ_ONLY;
							}
						}
						break;
				}

				// For records with this transfer method, the offline levels READ_ONLY and
				// NEED_SYNC drop to NONE, while FULL and DOWNLOAD_ONLY stay.
				if (state.TransferMethod == "apple")
				{
					if (access == UnlimitedAccess.READ_ONLY || access == UnlimitedAccess.NEED_SYNC)
					{
						access = UnlimitedAccess.NONE;
					}
				}
			}
			return access;
		}

		/// <summary>
		/// Returns the remaining grace time only for an ACTIVE record past its local expiry that
		/// still maps to READ_ONLY: expiry plus MAX_TIME_WITHOUT_SYNC minus now, so 2 days past
		/// expiry leaves 5 days. Every other case gives zero. The nested GetUnlimitedAccess call
		/// takes unlimitedLock again on the same thread.
		/// </summary>
		public TimeSpan GetConditionalReadOnlyAccess()
		{
			Configuration.SqlUnlimitedInfo state;
			TimeSpan timeLeft;
			lock (unlimitedLock)
			{
				state = GetCurrent();

				if (state.State != Core.Comm.Packets.Responses.Unlimited.UnlimitedState.ACTIVE || state.LocalExpirationTime >= DateTime.UtcNow)
				{
					return TimeSpan.FromSeconds(0);
				}

				if (GetUnlimitedAccess() != UnlimitedAccess.READ_ONLY)
				{
					return TimeSpan.FromSeconds(0);
				}

				timeLeft = state.LocalExpirationTime.Add(MAX_TIME_WITHOUT_SYNC).Subtract(DateTime.UtcNow);
			}
			return timeLeft;
		}

		/// <summary>
		/// Downloading and purchasing share one rule, FULL or DOWNLOAD_ONLY. Reading needs FULL or
		/// READ_ONLY, so DOWNLOAD_ONLY cannot read.
		/// </summary>
		public bool CanDownloadUnlimited
		{
			get
			{
				UnlimitedAccess access = GetUnlimitedAccess();

				return access == UnlimitedAccess.FULL || access == UnlimitedAccess.DOWNLOAD_ONLY;
			}
		}

		public bool CanReadUnlimited
		{
			get
			{
				UnlimitedAccess access = GetUnlimitedAccess();

				return access == UnlimitedAccess.READ_ONLY || access == UnlimitedAccess.FULL;
			}
		}

		public bool CanPurchaseUnlimited
		{
			get
			{
				UnlimitedAccess access = GetUnlimitedAccess();

				return access == UnlimitedAccess.FULL || access == UnlimitedAccess.DOWNLOAD_ONLY;
			}
		}

		private int? newWords;

		/// <summary>
		/// The unreported word count exists only while the current record has a WordsLeft value.
		/// Otherwise reads give 0 and writes are dropped without touching the database.
		/// </summary>
		public int NewWordsToReport
		{
			get
			{
				lock (unlimitedLock)
				{
					if (GetCurrent().WordsLeft == null)
					{
						return 0;
					}

					if (newWords == null)
					{
						newWords = getProperty<int>("new_words_read");
					}

					return (int)newWords;
				}
			}

			set
			{
				lock (unlimitedLock)
				{
					if (GetCurrent().WordsLeft == null)
					{
						return;
					}

					updateProperty("new_words_read", value);
					newWords = value;
				}
			}
		}

		/// <summary>
		/// Example: WordsLeft 1000 with 100 unreported words gives 900 / 200 = 4.5, which
		/// Math.Round rounds to even, giving 4. A negative difference is clamped to 0. The result
		/// is null when the current record has no WordsLeft.
		/// </summary>
		public double? RalmetraPagesLeft
		{
			get
			{
				double pages = 0.0;

				lock (unlimitedLock)
				{
					Configuration.SqlUnlimitedInfo state = GetCurrent();

					if (state.WordsLeft == null)
					{
						return null;
					}

					pages = state.WordsLeft.Value;

					pages -= NewWordsToReport;
				}

				return Math.Max(0, Math.Round(pages / 200.0));
			}
		}

		private ExternalAccountsList _externalAccounts;
		public ExternalAccountsList ExternalAccounts
		{
			get
			{
				if (_externalAccounts == null)
				{
					_externalAccounts = new SqlExternalAccountsList(KeyValueStore);
				}

				return _externalAccounts;
			}
		}

		private volatile string userdomain;

		/// <summary>
		/// Stored in the userdomain column as the enum member's name, written from value.ToString()
		/// by the setter.
		/// </summary>
		public Core.Comm.Domain CurrentlyLoggedInDomain
		{
			get
			{
				if (userdomain == null)
				{
					userdomain = getProperty<string>("userdomain", true);
				}
				// Case-insensitive parse of the stored enum name. An empty value means Ralmetra,
				// and an unknown name throws.
				return string.IsNullOrEmpty(userdomain) ? Core.Comm.Domain.Ralmetra : (Core.Comm.Domain)Enum.Parse(typeof(Core.Comm.Domain), userdomain, true);
			}
			private set
			{
				updateProperty("userdomain", value.ToString(), true);
				userdomain = value.ToString();
			}
		}
		/// <summary>
		/// The first read is marked by loginLoaded rather than a null check, so a NULL
		/// ralmetra_login is cached as well and not queried again.
		/// </summary>
		private volatile string lgmLogin;
		private bool loginLoaded;
		/// <summary>
		/// The fallback reads the username field directly, which is filled only after UserName has
		/// been read or set.
		/// </summary>
		public string RalmetraUserName
		{
			get
			{
				if (!loginLoaded)
				{
					lgmLogin = getProperty<string>("ralmetra_login", true);
					loginLoaded = true;
				}
				// With no stored Ralmetra login, the generic user name is used only while the
				// active domain is Ralmetra. Otherwise the result is null.
				return string.IsNullOrEmpty(lgmLogin) ? (CurrentlyLoggedInDomain == Core.Comm.Domain.Ralmetra ? username : null) : lgmLogin;
			}
			private set
			{
				updateProperty("ralmetra_login", value, true);
				lgmLogin = value;
			}
		}

		public bool IsLoggedInRalmetra
		{
			get
			{
				// Counts as logged in when activated and either a Ralmetra name exists or there
				// are no external accounts at all, so activation alone is enough.
				return IsActivated && (!string.IsNullOrEmpty(RalmetraUserName) || ExternalAccounts.Accounts.Count == 0);
			}
		}

		public bool IsLoggedInPlay
		{
			get
			{
				return IsLoggedInDomain(Core.Comm.Domain.Play);
			}
		}

		public bool IsLoggedInApple
		{
			get
			{
				return IsLoggedInDomain(Core.Comm.Domain.Apple);
			}
		}
		public bool IsLoggedInSamsung
		{
			get
			{
				return IsLoggedInDomain(Core.Comm.Domain.Samsung);
			}
		}
		public bool IsLoggedInTalvoZo
		{
			get
			{
				return IsLoggedInDomain(Core.Comm.Domain.TalvoZo);
			}
		}

		public bool IsLoggedInPlus
		{
			get
			{
				return IsLoggedInDomain(Core.Comm.Domain.Plus);
			}
		}

		/// <summary>
		/// Placeholder accounts added by UpdateAccountsInfo count as logged in, because only the
		/// domain is compared.
		/// </summary>
		public bool IsLoggedInDomain(Core.Comm.Domain d)
		{
			return IsActivated && ExternalAccounts.Accounts.Where(a => a.Domain == d).Any();
		}

		/// <summary>
		/// Grace window after the local expiry, used by GetUnlimitedAccess and
		/// GetConditionalReadOnlyAccess.
		/// </summary>
		private static readonly TimeSpan MAX_TIME_WITHOUT_SYNC = TimeSpan.FromDays(7);
		/// <summary>
		/// Row limit applied by RemoveOldLogEntries.
		/// </summary>
		private const int MAX_UNLIMITED_BACKLOG = 10;

		/// <summary>
		/// Newest unlimited record or a dummy; it is read and replaced only under unlimitedLock.
		/// </summary>
		private SqlUnlimitedInfo current;
		private readonly object unlimitedLock = new object();
	}
}
