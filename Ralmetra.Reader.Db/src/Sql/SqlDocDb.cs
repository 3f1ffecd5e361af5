using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Sql.Documents;
using Ralmetra.Reader.Db.UserItems;
#if ANDROID
using Ralmetra.Reader.Native.Platforms.Monodroid;
#endif

namespace Ralmetra.Reader.Db.Sql
{
	public sealed class SqlDocDb : SqlDatabase, IDocDb
	{
		public const string DOC_PATH = "doc.db3";
        public static string DEFAULT_PATH = DOC_PATH;
		protected internal static SqlDocDb instance = null;
		private static bool shouldInsertDefaultData = false;
		private const string MANUAL_PREFIX = "manual-";

		static SqlDocDb()
		{
			// When DATA_DIR is set, the database file lives inside it; otherwise the bare file
			// name is used as the path.
			if (!string.IsNullOrEmpty(SqlConfig.DATA_DIR))
				DEFAULT_PATH = Path.Combine(SqlConfig.DATA_DIR, DEFAULT_PATH);
		}

		public static SqlDocDb Instance
		{
			get
			{
				// The lock makes the check and the creation of the single instance one step when
				// several threads ask for it at once.
				lock (DEFAULT_PATH)
				{
					if (instance == null)
						Initialize();
					return instance;
				}
			}
		}

		/// <summary>
		/// A second call throws, so the instance is created only once for the process.
		/// </summary>
		public static void Initialize()
		{
			if (instance == null)
				instance = new SqlDocDb(DEFAULT_PATH);
			else
				throw new Exception("database already inited!");
		}

		private string insertPluginFormat = @"INSERT INTO Plugin
			  (id, description, name, assembly_name,
			   class_name, provider, version, load_index,
			   type)
			  VALUES
			  (:id, :desc, :name,
			   :asm, :cl,
			   :provider, :version, :idx, :type);";
		private string insertShelfFormat = @"INSERT INTO BookShelf(id, name, is_custom, version, shelf_order)
			  VALUES (:id, :name, 0, 1, :order);";
		private string insertCategoryFormat = @"INSERT INTO Category(id, name, description)
			  VALUES (:id, :name, :desc);";
		private readonly SqlSyncDates dates = new SqlSyncDates();

	    private SqlDocDb(string path)
			: base(path)
		{
			this.path = path;
		}

		public VersionInfo UserManual
		{
			get
			{
				// The locale "pl" selects the version with id 50; every other locale gets id 51.
				if (SqlConfig.Instance.LanLocale == "pl")
					return VersionInfo.getById(50);
				return VersionInfo.getById(51);
			}
		}

		public void deactivate()
		{
			Log.Verbose(this, "deactivate");

			// innerClear keeps Plugin, Plugin_Type, Category and BookShelf, so deactivation
			// removes user content while the default rows survive.
			innerClear();

			// Custom plugins and custom shelves are removed here, outside innerClear, which leaves
			// the built-in ones in place.
			PluginInfo.deleteAllCustom();
			UserItemFactory.Bookshelves.deleteAllCustom();

			// The built-in extension and manual are inserted again because innerClear emptied
			// Document and Version.
			insertDefaultPlatformExtensions();
			insertManuals();
            // The document cache is reset last so it cannot keep serving documents that were just
            // deleted.
            DocumentCache.resetCache();
		}

		protected override void createDb()
		{
			// CreateTable gets the list of existing tables, so createDb can run against a database
			// that already has some tables.
			List<string> tables = GetAllTables();

			using (IDbCommand cmd = getCommand())
			{
				CreateTable(tables, cmd, "Category", @"CREATE TABLE Category(
					id bigint PRIMARY KEY ,
					name varchar(128) UNIQUE NOT NULL,
					description text NULL
				 );");

				CreateTable(tables, cmd, "Genre", @"CREATE TABLE Genre(
                    id bigint PRIMARY KEY ,
                    name varchar(128) UNIQUE NOT NULL,
                    parent bigint DEFAULT NULL
                 );");

				CreateTable(tables, cmd, "Subscription", @"CREATE TABLE  Subscription(
				id int PRIMARY KEY,
				name varchar(128) NOT NULL,
				description text NULL,
				date_end datetime NOT NULL,
				date_start datetime NOT NULL
			);");

				CreateTable(tables, cmd, "Document", @"CREATE TABLE  Document(
				id bigint PRIMARY KEY,
				name varchar(128) NOT NULL,
				temp_file varchar(128) NULL,
				update_state int NOT NULL DEFAULT 0,
				update_policy int NOT NULL DEFAULT 0,
				id_subscription int NULL,
				author nvarchar(100) NULL,
				auto_update bit NOT NULL DEFAULT 1,
				id_category bigint NOT NULL,
                is_imported bit NOT NULL DEFAULT 0,
				FOREIGN KEY (id_subscription) REFERENCES Subscription(id),
				FOREIGN KEY (id_category) REFERENCES Category(id)
			);");

				// id is INTEGER PRIMARY KEY, so SQLite uses it as the rowid and assigns a value
				// when an insert leaves it out.
				CreateTable(tables, cmd, "Version", @"CREATE TABLE  Version(
				id INTEGER PRIMARY KEY ,
				size bigint NOT NULL DEFAULT 0,
				id_document bigint NOT NULL,
				version_number bigint NOT NULL,
				download_date datetime NOT NULL,
				publish_date datetime NOT NULL,
				file_name varchar(128) UNIQUE NOT NULL,
				last_access_pos int NULL,
				last_access_time datetime NULL,
				access_count int DEFAULT 0,
				user_rating int DEFAULT NULL,
				description ntext NULL,
				issue_name nvarchar(128) DEFAULT NULL,
				is_trashed bit NOT NULL DEFAULT 0,
                progress int DEFAULT 0,
                time_spent bigint DEFAULT 0,
                total_time_spent bigint DEFAULT 0,
                total_access_count bigint DEFAULT 0,
                start_date datetime DEFAULT NULL,
                end_date datetime DEFAULT NULL,
                user_rating_edited bigint DEFAULT NULL,
                is_indexed bit NOT NULL default 0,
                is_sample bit NOT NULL DEFAULT 0,
                is_hybrid bit NOT NULL DEFAULT 0,
                content_type int NOT NULL DEFAULT 1,
                selected_content_type int NOT NULL DEFAULT 0,
                available_version bigint NOT NULL DEFAULT 0,
                is_unlimited bit NOT NULL DEFAULT 0,
                total_words_count bigint DEFAULT -1,
                total_ralmetra_pages int null,
                read_range text null,
                last_position_sync datetime null,
                last_rating_sync datetime null,
                presentation_mode int null,

                audio_voice nvarchar(200) null,
                audio_duration bigint not null default 0,
                audio_is_tts bigint not null default 0,
                linked_ebook_ver_id bigint null,
                linked_audiobook_ver_id bigint null,
                audio_map_file varchar(50) null,
                has_linked_audio bit not null default 0,
                
                is_revoked bit not null default 0,
                synced_audio_is_artificial bit not null default 0,
                synced_audio_voice_name nvarchar(200) null,
                synced_audio_duration bigint not null default 0,

                last_position_modified datetime null,
                first_download_date datetime null,
                last_local_pos int null,

                last_trash_change datetime null,

                rating_dialog_shown bit not null default 0,
                last_modification_date datetime null,

                cover_url ntext default null,

				FOREIGN KEY (id_document) REFERENCES Document(id),              
                FOREIGN KEY (linked_ebook_ver_id) REFERENCES Version(id)
			 );");

				CreateTable(tables, cmd, "Sample", @"CREATE TABLE Sample(
	            id bigint NOT NULL,
	            id_doc bigint NOT NULL,
	            full_doc_id bigint NOT NULL,
	            full_version bigint NOT NULL,
	            unique(full_doc_id, full_version),
	            foreign key(id) references Version(id),
	            foreign key(id_doc) references Document(id)
            );");

				CreateTable(tables, cmd, "TimeStats", @"create table TimeStats(
                id INTEGER PRIMARY KEY,
	            id_version bigint not null,
	            local_start_time bigint not null,
	            length int not null,
	            word_count int default null,
                send bit not null default 0,
                read_range text null,
                utc_offset int default null,
                last_position_sync datetime default null,
                last_rating_sync datetime default null,
                is_audio int null,
                was_listen bit not null default 0,
                is_finished bit not null default 0,	
	            foreign key (id_version) references Version(id)
            );");
				CreateTable(tables, cmd, "Content", @"create table Content(
	            id_version bigint not null,
	            filename nvarchar(255) not null,
	            idx int not null,
	            size int not null,
                downloaded_size int not null default 0,
	            md5hash varbinary(32),
	            content_type int not null,
	            foreign key (id_version) references Version(id)
            );
                CREATE INDEX ix_timestats_send
                ON TimeStats (send);");


				CreateTable(tables, cmd, "Synchronization", @"CREATE TABLE Synchronization(
				id INTEGER PRIMARY KEY,
				date datetime NOT NULL
			);");

				CreateTable(tables, cmd, "Syn_Item", @"CREATE TABLE Syn_Item(
				id INTEGER PRIMARY KEY,
				id_item bigint NOT NULL,
				version_prev bigint NULL,
				version_curr bigint NOT NULL,
				item_type int NOT NULL,
				download_size int NOT NULL,
				status int NOT NULL,
				error text NULL,
				id_syn int NOT NULL,
				
				FOREIGN KEY (id_syn) REFERENCES Synchronization(id)
			 );");

				// Sync keys are limited to varchar(10); the default keys, such as "shelves", fit
				// in it.
				CreateTable(tables, cmd, "Sync_Dates", @"CREATE TABLE Sync_Dates(
	            key varchar(10) NOT NULL PRIMARY KEY,
	            value datetime DEFAULT NULL
            );");

				CreateTable(tables, cmd, "Plugin_Type", @"CREATE TABLE  Plugin_Type(
				id INTEGER PRIMARY KEY ,
				interface_name varchar(255) UNIQUE NOT NULL
			);");

				CreateTable(tables, cmd, "Plugin", @"CREATE TABLE  Plugin(
				id bigint PRIMARY KEY,
				--config_file varchar(255),
				description text,
				name varchar(100) NOT NULL,
				assembly_name varchar(100) NOT NULL,
				class_name varchar(255) NOT NULL UNIQUE,
				provider nvarchar(100) NOT NULL,
				version bigint NOT NULL,
				enabled bit NOT NULL DEFAULT 1,
				--loaded bit NOT NULL DEFAULT 0,
				load_index int NOT NULL,
				last_update datetime NULL,
				update_state int NOT NULL DEFAULT 0,
				type int NOT NULL,
				temp_update_file varchar(40) NULL,
				max_core_version bigint NULL,
				FOREIGN KEY (type) REFERENCES Plugin_Type(id) 
			);");

				CreateTable(tables, cmd, "Plugin_Permission", @"CREATE TABLE Plugin_Permission(
				id INTEGER PRIMARY KEY,
				permission_type int NOT NULL,
				level int NOT NULL,
				id_plugin bigint NOT NULL,
				granted bit NOT NULL DEFAULT 0,
				FOREIGN KEY (id_plugin) REFERENCES Plugin(id)
			);");

				CreateTable(tables, cmd, "Document_Plugin", @"CREATE TABLE Document_Plugin(
				id_doc bigint NOT NULL,
				id_plugin bigint NOT NULL,
				FOREIGN KEY (id_doc) REFERENCES Document(id),
				FOREIGN KEY (id_plugin) REFERENCES Plugin(id)
			);");

				CreateTable(tables, cmd, "Dll", @"CREATE TABLE Dll(
				id_plugin bigint NOT NULL,
				file varchar(128) NOT NULL,
				temp_file varchar(128) NULL,
				to_del bit NOT NULL DEFAULT 0,
				PRIMARY KEY(id_plugin, file),
				FOREIGN KEY (id_plugin) REFERENCES Plugin(id)
			);");

				CreateTable(tables, cmd, "User_File", @"CREATE TABLE User_File(
				id bigint PRIMARY KEY,
				id_plugin bigint NOT NULL,
				file varchar(128) NOT NULL,
				last_modified datetime NOT NULL,
				FOREIGN KEY (id_plugin) REFERENCES Plugin(id)
			);");

				CreateTable(tables, cmd, "Note", @"CREATE TABLE Note(
				id bigint PRIMARY KEY,
				guid varchar(40) NOT NULL UNIQUE,
				content ntext NOT NULL,
				version bigint NOT NULL,
				date_created datetime NOT NULL,
				last_sync_version bigint DEFAULT NULL,
				name nvarchar(128) NOT NULL,
                removed bit NOT NULL DEFAULT 0
			 );");

				CreateTable(tables, cmd, "Underscore", @"CREATE TABLE Underscore(
				id bigint PRIMARY KEY,
				guid varchar(40) NOT NULL UNIQUE,
				id_version bigint NOT NULL,
				text_start bigint NOT NULL,
				text_length bigint NOT_NULL,
                removed bit NOT NULL DEFAULT 0,
				FOREIGN KEY(id_version) REFERENCES Version(id)
			  );");

				CreateTable(tables, cmd, "Text_Fragment", @"CREATE TABLE Text_Fragment(
				id bigint PRIMARY KEY,
				id_version bigint NOT NULL,
				name nvarchar(128) DEFAULT NULL,
				guid varchar(40) NOT NULL UNIQUE,
				description ntext DEFAULT NULL,
				version bigint NOT NULL,
				last_sync_version bigint DEFAULT NULL,
				text_start bigint NOT NULL,
				text_length bigint NOT NULL DEFAULT 0,
				content ntext DEFAULT NULL,
				is_bookmark bit NOT NULL DEFAULT 1,
				date_created datetime NOT NULL,
                sync_to_face bit NOT NULL DEFAULT 1,
                removed bit NOT NULL DEFAULT 0,
				FOREIGN KEY (id_version) REFERENCES Version(id)
			 );");

				// Shelf names and orders are both unique, so a new shelf needs an unused name and
				// an unused order.
				CreateTable(tables, cmd, "BookShelf", @"CREATE TABLE BookShelf(
			  id bigint PRIMARY KEY,
			  name nvarchar(64) NOT NULL UNIQUE,
			  version bigint NOT NULL,
			  last_sync_version bigint DEFAULT NULL,
			  is_custom bit DEFAULT 1,
              removed bit NOT NULL DEFAULT 0,
              last_sync_name nvarchar(128) DEFAULT NULL,    
			  shelf_order int NOT NULL UNIQUE
			 );");

				CreateTable(tables, cmd, "BookShelf_Version", @"CREATE TABLE BookShelf_Version(
			  id_shelf bigint NOT NULL,
			  id_version bigint NOT NULL,
			  assingment_date datetime NULL,
			  FOREIGN KEY (id_shelf) REFERENCES BookShelf(id),
			  FOREIGN KEY (id_version) REFERENCES Version(id),
			  PRIMARY KEY(id_shelf, id_version)
			);");
			}
		}

		protected override void fillDb()
		{

			Log.Verbose(this, "filling DOC tables");

			// Categories are inserted first because every Document needs an id_category that
			// refers to Category(id).
			insertDefaultCategories();

			insertDefaultData();
			Log.Verbose(this, "filling DOC tables DONE");
		}

		protected override bool checkFirstRun()
		{
			using (IDbCommand cmd = getCommand())
			{
				cmd.CommandText = "SELECT COUNT(id) FROM Category";
				// A Category table with no rows is taken as a first run, so the default categories
				// must always be present once filling has finished.
				return Convert.ToInt64(cmd.ExecuteScalar()) == 0;
			}
		}

		internal static bool ShouldInsertDefaultData
		{
			get
			{
				// A true value set before the instance exists only stores the flag and inserts
				// nothing at that point.
				return shouldInsertDefaultData;
			}
			set
			{
				shouldInsertDefaultData = value;
				// Setting the flag to true runs the default inserts at once when the database
				// already exists; each insert checks for existing rows first, so repeated calls
				// add no duplicates.
				if (shouldInsertDefaultData && instance != null)
				{
					instance.insertDefaultData();
				}
			}
		}
		
		private void insertDefaultData()
		{
			Log.Verbose(this, "insert default data");

			// Order matters: platform extensions and manuals insert Documents under categories 1
			// and 2, which fillDb inserts earlier.
			insertDefaultPlatformExtensions();
			insertDefaultPluginTypes();
			insertDefaultBookShelves();
			insertManuals();
			insertSyncDates();
		}

		/// <summary>
		/// insertCategory has no existence check, so this must run only when Category is empty; a
		/// second run would fail on the primary key and the unique name.
		/// </summary>
		private void insertDefaultCategories()
		{
			insertCategory(1, "cat_app", "cat_app_desc");
			insertCategory(2, "cat_book", "cat_book_desc");
			insertCategory(3, "cat_magazine", "cat_magazine_desc");
		}

		private void insertDefaultPluginTypes()
		{
			insertPluginType(6, "Plugin_helper_dll");
			insertPluginType(100, "Ralmetra.Reader.Plugins.IPlugin");
			insertPluginType(104, "Ralmetra.Reader.Plugins.IHttpQueryPlugin");
			insertPluginType(106, "Ralmetra.Reader.Sync.Plugins.ISynchronizationPlugin");
		}

		/// <summary>
		/// The shelf ids and orders come in pairs; shelf_order is unique, so a shelf added later
		/// must not reuse 1, 2 or 4.
		/// </summary>
		private void insertDefaultBookShelves()
		{
			insertBookShelf(1, "shelf_top", 1);
			insertBookShelf(2, "shelf_downloaded", 2);
			insertBookShelf(4, "shelf_trash", 4);
		}

		private void insertDefaultPlatformExtensions()
		{
			insertPlatformExtension("notepad", "img/icons/notepad.gif", "img/menu/notepad.gif", "/?lgm-notes=true", 1);
		}

		private void insertManuals()
		{
            Log.Verbose(this, "insert manuals");
#if ANDROID
			if (DeviceHardwareUtils.IsInkBook)
#else
			// Only Android inkBOOK devices carry the manual.
			if (false)
#endif
			{
				long? id = null;
				using (IDbCommand cmd = getCommand())
				{
					// An existing manual row is found by author and name, so repeated runs reuse
					// its id and replace the same document instead of adding another copy.
					cmd.CommandText = "SELECT id FROM Document WHERE author='Ralmetra' AND name='Pierwsze kroki'";

					using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
					{
						if (reader.Read())
							id = reader.GetInt64(0);
						reader.Close();
					}
				}

				if (id == null)
				{
					Random rand = new Random();
					long random;
					do
					{
						// Manual document ids are drawn from 20000000000 to 20000999999, far above
						// the small ids used for categories and built-in entries, and the loop
						// keeps drawing until an id is found that no Document row uses yet.
						random = rand.Next(1000000) + 20000000000;
						using (IDbCommand cmd = getCommand())
						{
							cmd.CommandText = "SELECT COUNT(*) FROM Document WHERE id=:id";
							cmd.Parameters.Add(getParameter(":id", random));
							if (getValue<int>(cmd.ExecuteScalar()) == 0)
							{
								id = random;
							}
						}
					} while (id == null);
				}

				insertManual(id.Value, "pl", "Pierwsze kroki");
			}
		}

		private void insertSyncDates()
		{
			insertSyncDateDefault("meta");
			insertSyncDateDefault("time");
			insertSyncDateDefault("notes");
			insertSyncDateDefault("shelves");
			insertSyncDateDefault("fs_req");
		}

		/// <summary>
		/// Any count other than 1 leads to an insert, so a key that is already present exactly once
		/// is skipped and a missing key gets a NULL date.
		/// </summary>
		private void insertSyncDateDefault(string name)
		{
			IDbCommand cmd = getCommand();
			cmd.CommandText = "SELECT Count(*) FROM Sync_Dates WHERE key = :name";
			cmd.Parameters.Add(getParameter(":name", name));
			if (getValue<int>(cmd.ExecuteScalar()) != 1)
			{
				IDbCommand cmd2 = getCommand();
				cmd2.CommandText = "INSERT INTO Sync_Dates(key, value) Values(:name, NULL);";
				cmd2.Parameters.Add(getParameter(":name", name));
				cmd2.ExecuteNonQuery();
			}
		}

		private void insertManual(long id, string lan, string name)
		{
			string path = Path.Combine(SqlConfig.Instance.DocumentFolder, MANUAL_PREFIX + lan);
			long size = 0;
			// When the manual directory or its epub file is missing, nothing is deleted or
			// inserted and any existing manual rows stay as they were.
			if (Directory.Exists(path))
			{
				path = Path.Combine(path, lan + ".epub");
				if (File.Exists(path))
				{
					FileInfo fi = new FileInfo(path);
					size = fi.Length;
				}
				else
				{
					Log.Warning(this, "unable to locate manual file for language {0}", lan);
					return;
				}
			}
			else
			{
				Log.Warning(this, "unable to locate manual directory for language {0}", lan);
				return;
			}
			// The old Document and Version rows for this id are deleted before inserting, so
			// calling this again, for example after deactivate, leaves exactly one manual entry.
			IDbCommand deleteDocCmd = getCommand();
			deleteDocCmd.CommandText = "DELETE FROM Document WHERE id=" + id + ";";
			deleteDocCmd.ExecuteNonQuery();

			IDbCommand deleteVerCmd = getCommand();
			deleteVerCmd.CommandText = "DELETE FROM Version WHERE id_document=" + id + ";";
			deleteVerCmd.ExecuteNonQuery();

			IDbCommand cmd = getCommand();
			cmd.CommandText = @"INSERT INTO Document
									(id, name,
									 id_subscription, author, auto_update, id_category)
									VALUES (:id, :name, :subs, :author, :autoupdate, :cat);";
			cmd.Parameters.Add(getParameter(":id", id));
			cmd.Parameters.Add(getParameter(":subs", null));
			cmd.Parameters.Add(getParameter(":name", name));
			cmd.Parameters.Add(getParameter(":author", "Ralmetra"));
			cmd.Parameters.Add(getParameter(":autoupdate", false));
			cmd.Parameters.Add(getParameter(":cat", 2L));

			cmd.ExecuteNonQuery();

			cmd.Parameters.Clear();

			cmd.CommandText = @"INSERT INTO Version
									(id, id_document, version_number, download_date, publish_date, file_name, size)
									VALUES (:id, :doc, :ver, :date, :pubdate, :file, :size);";
			// The Version row takes the same id as its Document, so one number identifies both
			// rows of the manual.
			cmd.Parameters.Add(getParameter(":id", id));
			cmd.Parameters.Add(getParameter(":doc", id));
			cmd.Parameters.Add(getParameter(":ver", 1));
			cmd.Parameters.Add(getParameter(":date", DateTime.Now));
			cmd.Parameters.Add(getParameter(":pubdate", DateTime.Now));
			// file_name is unique in Version, so only one manual per language can be stored at a
			// time.
			cmd.Parameters.Add(getParameter(":file", MANUAL_PREFIX + lan));
			cmd.Parameters.Add(getParameter(":size", size));

			cmd.ExecuteNonQuery();
		}
		
		private void insertPlatformExtension(string name, string iconUrl, string menuIcon, string url, int id)
		{
			using (IDbCommand cmd = getCommand())
			{
				// Platform extensions are stored as Documents with the negated id (id 1 becomes
				// Document -1) while their Version row keeps the positive id, which keeps them
				// apart from downloaded documents.
				cmd.CommandText = "SELECT id FROM Document WHERE id=" + -id + ";";
				bool exists = false;
				using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (reader.Read())
						exists = true;
				}

                using (IDbCommand cmd2 = getCommand())
                {
                    // The same parameters serve both the INSERT and the UPDATE, so running this
                    // again, as deactivate does, refreshes the entry instead of failing on the
                    // primary key.
                    if (!exists)
                    {
                        cmd2.CommandText = @"INSERT INTO Document
										(id, name,
										 temp_file, 
										 id_subscription, author, auto_update, id_category)
										VALUES (:id, :name,
										 :temp,
										 :subs, :author, :autoupdate, :cat);";
                    }
                    else
                    {
                        cmd2.CommandText = @"UPDATE Document
										SET name = :name,
										 temp_file = :temp,
										 id_subscription = :subs, author=:author, 
										 auto_update=:autoupdate, id_category=:cat
										WHERE id=:id";
                    }

                    cmd2.Parameters.Add(getParameter(":id", -id));
                    // The menu icon path is kept in temp_file and the main icon path in the
                    // Version description.
                    cmd2.Parameters.Add(getParameter(":temp", menuIcon));
                    cmd2.Parameters.Add(getParameter(":subs", null));
                    cmd2.Parameters.Add(getParameter(":name", name));
                    cmd2.Parameters.Add(getParameter(":author", "Ralmetra"));
                    cmd2.Parameters.Add(getParameter(":autoupdate", true));
                    cmd2.Parameters.Add(getParameter(":cat", 1L));

                    cmd2.ExecuteNonQuery();

                    // Parameters are cleared because the second statement reuses this command with
                    // a different set of names.
                    cmd2.Parameters.Clear();

                    if (!exists)
                    {
                        cmd2.CommandText = @"INSERT INTO Version
										(id, id_document, version_number, download_date, publish_date, file_name,
										 last_access_pos, last_access_time, description)
										VALUES (:id, :doc, :ver, :date, :pubdate, :file,
										 :pos, :time, :desc);";
                    }
                    else
                    {
                        cmd2.CommandText = @"UPDATE Version
										SET id_document=:doc, version_number=:ver, download_date=:date, publish_date=:pubdate, 
											file_name=:file, last_access_pos=:pos, last_access_time=:time, description = :desc
										WHERE id=:id;";
                    }

                    cmd2.Parameters.Add(getParameter(":id", id));
                    cmd2.Parameters.Add(getParameter(":doc", -id));
                    cmd2.Parameters.Add(getParameter(":ver", 1));
                    cmd2.Parameters.Add(getParameter(":date", DateTime.Now));
                    cmd2.Parameters.Add(getParameter(":pubdate", DateTime.Now));
                    cmd2.Parameters.Add(getParameter(":file", url));
                    cmd2.Parameters.Add(getParameter(":pos", null));
                    cmd2.Parameters.Add(getParameter(":time", null));
                    cmd2.Parameters.Add(getParameter(":desc", iconUrl));

                    cmd2.ExecuteNonQuery();
                }
			}
		}
		
		private void insertPluginType(int id, string type)
		{
			try
			{
				using (IDbCommand cmd = getCommand())
				{
					cmd.CommandText = "SELECT Count(id) FROM Plugin_Type WHERE id=" + id;
					// A type row that already exists is left untouched, including its interface
					// name.
					if (getValue<int>(cmd.ExecuteScalar()) == 1)
						return;
					cmd.CommandText = @"INSERT INTO Plugin_Type(id, interface_name)
			  VALUES (:id, :type);
			";
					cmd.Parameters.Add(getParameter(":id", id));
					cmd.Parameters.Add(getParameter(":type", type));
					int result = cmd.ExecuteNonQuery();
					Log.Verbose(this, "inserting into config: plugin_type {0} = {1}", type, result);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(this, "could not insert into plugin_type {0} ! {1} {2}", type, ex.Message, ex.StackTrace);
			}
		}

		private void insertPlugin(int id, string desc, string name, string asmName, string className, string provider, int version, int loadIndex, int type)
		{
			try
			{
				using (IDbCommand cmd = getCommand())
				{
					cmd.CommandText = "SELECT id, assembly_name, class_name, load_index FROM Plugin WHERE id=" + id +
									  ";";
					bool update = false;
					// An existing plugin row with a different assembly, class or load index has
					// those three fields rewritten; other columns stay as they are.
					using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
					{
						if (reader.Read())
						{
							string asm = getValue<string>(reader, "assembly_name");
							string cl = getValue<string>(reader, "class_name");
							int lidx = getValue<int>(reader, "load_index");
							if (asm.Equals(asmName) && cl.Equals(className))
							{
								return;
							}
							else
							{
								update = true;
							}
							if (asm.Equals(asmName) && cl.Equals(className) && loadIndex == lidx)
							{
								return;
							}
							else
							{
								update = true;
							}
						}
					}
					if (update)
					{
						using (IDbCommand cmd2 = getCommand())
						{
							Log.Verbose(this, "updating plugin info for {0}", className);
							cmd2.CommandText =
								"UPDATE Plugin SET assembly_name = :asm, class_name = :cl, load_index = :idx WHERE id = :id";
							cmd2.Parameters.Add(getParameter(":asm", asmName));
							cmd2.Parameters.Add(getParameter(":cl", className));
							cmd2.Parameters.Add(getParameter(":id", id));
							cmd2.Parameters.Add(getParameter(":idx", loadIndex));

							cmd2.ExecuteNonQuery();
							return;
						}
					}
					// Only ids not yet in Plugin reach the insert.
					Log.Verbose(this, "inserting plugin {0} to DB", name);
					try
					{
						using (IDbCommand cmd2 = getCommand())
						{
							cmd2.CommandText = insertPluginFormat;
							cmd2.Parameters.Add(getParameter(":id", id));
							cmd2.Parameters.Add(getParameter(":desc", desc));
							cmd2.Parameters.Add(getParameter(":name", name));
							cmd2.Parameters.Add(getParameter(":asm", asmName));
							cmd2.Parameters.Add(getParameter(":cl", className));
							cmd2.Parameters.Add(getParameter(":provider", provider));
							cmd2.Parameters.Add(getParameter(":version", version));
							cmd2.Parameters.Add(getParameter(":idx", loadIndex));
							cmd2.Parameters.Add(getParameter(":type", type));
							cmd2.ExecuteNonQuery();
						}
					}
					catch (Exception ex)
					{
						Log.Error("inserting plugin {0} to DB: {1} {2}", name, ex.Message, ex.StackTrace);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("checking plugin {0} in DB: {1} {2}", name, ex.Message, ex.StackTrace);
			}
		}

		private void insertBookShelf(long id, string name, int order)
		{
			// The same command is reused for the insert, so the :id parameter added for the SELECT
			// also feeds the INSERT.
			using (IDbCommand cmd = getCommand())
			{
				cmd.CommandText = "SELECT Count(id) FROM BookShelf WHERE id = :id";
				cmd.Parameters.Add(getParameter(":id", id));
				if (getValue<int>(cmd.ExecuteScalar()) == 0)
				{
					cmd.CommandText = insertShelfFormat;
					cmd.Parameters.Add(getParameter(":name", name));
					cmd.Parameters.Add(getParameter(":order", order));
					cmd.ExecuteNonQuery();
				}
			}
		}

		private void insertCategory(long id, string name, string description)
		{
			using (IDbCommand cmd = getCommand())
			{
				cmd.CommandText = insertCategoryFormat;
				cmd.Parameters.Add(getParameter(":id", id));
				cmd.Parameters.Add(getParameter(":name", name));
				cmd.Parameters.Add(getParameter(":desc", description));
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// A full clear also empties Plugin and Plugin_Type, which innerClear keeps.
		/// </summary>
		protected override void clearDb()
		{
			innerClear();
			clearTable("Plugin");
			clearTable("Plugin_Type");
		}

		private void innerClear()
		{
			clearTable("User_File");
			clearTable("Dll");
			clearTable("Document_Plugin");
			clearTable("Plugin_Permission");

			// Child tables are cleared before the tables they refer to, for example Syn_Item
			// before Synchronization and Version before Document.
			clearTable("Syn_Item");
			clearTable("Synchronization");

			clearTable("Version");
			clearTable("Document");
			clearTable("Subscription");

			clearTable("BookShelf_Version");

			clearTable("Text_Fragment");
			clearTable("Underscore");
			clearTable("User_File");
			clearTable("Note");

			clearTable("Sample");

			clearTable("TimeStats");
			clearTable("Content");

			// The sync dates are cleared along with the data, so the next sync starts without
			// saved dates.
			dates.clearDates();
		}

		public ISyncDates SynchronizationDates
		{
			get
			{
				return dates;
			}
		}

		public IKeyStore KeyStore
		{
			get
			{
				return Encrypted.KeyStore.Instance;
			}
		}

		public void save(DocObject obj)
		{
			obj.save();
		}

		private void UpdateDBSchema(long fromVersion)
		{
			string sql = "";
			// Each step runs when the stored version is below its number, so an old database goes
			// through every later step in order; for example, from version 23 the steps for 24
			// through 29 all run.
			if (fromVersion < 6)
			{
				// A failing ALTER, such as one for a column that already exists, is logged and the
				// upgrade goes on.
				try
				{
					var cmd = getCommand();
					sql =
						"alter table Document add column is_imported bit NOT NULL DEFAULT 0;";
					cmd.CommandText = sql;
					cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Log.Warning(this, "adding column is_imported: {0} {1}", ex.Message, ex.StackTrace);
				}
			}

			if (fromVersion < 12)
			{
				try
				{
					var cmd = getCommand();
					sql =
						"alter table Version add column total_words_count bigint DEFAULT -1;";
					cmd.CommandText = sql;
					cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Log.Warning(this, "adding column total_words_count: {0} {1}", ex.Message, ex.StackTrace);
				}
			}

			if (fromVersion < 22)
			{
				try
				{
					var cmd = getCommand();
					sql = @"alter table Version add column total_ralmetra_pages int null;
                                   alter table Version add column read_range text null;
                                   ";
					cmd.CommandText = sql;
					cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Log.Warning(this, "adding column total_ralmetra_pages, read_range: {0} {1}", ex.Message, ex.StackTrace);
				}
			}

			if (fromVersion < 24)
			{
				try
				{
					var cmd = getCommand();
					sql = @"alter table Version add column last_position_sync datetime null;
                                   alter table Version add column last_rating_sync datetime null;
                                   ";
					cmd.CommandText = sql;
					cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Log.Warning(this, "adding column last_position_sync, last_rating_sync: {0} {1}", ex.Message, ex.StackTrace);
				}
				try
				{
					var cmd = getCommand();
					sql = @"alter table TimeStats add column read_range text null;
                                   alter table TimeStats add column utc_offset int default null;
                                   alter table TimeStats add column last_position_sync datetime default null;
                                   alter table TimeStats add column last_rating_sync datetime default null;
                                   ";
					cmd.CommandText = sql;
					cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Log.Warning(this, "adding column read_range, utc_offset, last_postion_sync, last_rating_sync: {0} {1}", ex.Message, ex.StackTrace);
				}
			}

			// Script steps have no try block here, so an error from ExecuteScript leaves this
			// method before the version is recorded.
			if (fromVersion < 25)
			{
				ExecuteScript("Scripts/dbpatch_doc5.sql");
				ExecuteScript("Scripts/dbpatch_doc6.sql");
				ExecuteScript("Scripts/dbpatch_doc7.sql");
				ExecuteScript("Scripts/dbpatch_doc8.sql");

				ExecuteScript("Scripts/doc_lgm_patch_2_00.sql");
			}
			if (fromVersion < 26)
			{
				ExecuteScript("Scripts/dbpatch_doc9.sql");
			}
			if (fromVersion < 27)
			{
				ExecuteScript("Scripts/dbpatch_doc10.sql");
			}

			if (fromVersion < 28)
			{
				ExecuteScript("Scripts/doc_lgm_patch_2_10.sql");
			}

			if (fromVersion < 29)
			{
				ExecuteScript("Scripts/dbpatch_doc11.sql");
			}


			// The version is written only after every step has run, so the next upgrade starts
			// from 29.
			Config.Instance.UpdaterVersion = 29;
		}
	}
}
