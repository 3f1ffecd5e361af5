/*
 * Singleton encrypted SQLite store that keeps per-document key material in one table whose table
 * and column names are hashed. Instance creates the store lazily at StaticStoreFile, and
 * staticRecreate deletes that file and builds a new instance. Commands from getCommand rewrite
 * plain names to hashed ones and wrap readers for decryption, while createDb and checkFirstRun use
 * the base command and hash names themselves. The static helpers forward to the current instance,
 * so Instance or staticRecreate must have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Data;
using Ralmetra.Reader.Native.Platforms.Utils;
using Ralmetra.Core.Utils.Encryption;

namespace Ralmetra.Reader.Db.Sql.Encrypted
{
    class KeyStore : EncryptedDatabase, IKeyStore
    {
        internal const String TABLE_NAME = "Store";
        internal const String COL_DOC_ID = "id_doc";
        internal const String COL_IV = "iv";
        internal const String COL_KEY = "key";
        internal const String COL_SECRET = "secret";
        internal const String COL_PASS = "pass";
        internal const String COL_SEED = "seed";
        internal const String COL_DRM = "drm";
        internal const String COL_EPUB_ID = "id_epub";

        internal static readonly String DEFAULT_PATH = Path.Combine(SqlConfig.DATA_DIR, "store");
        public static String StaticStoreFile { get; private set; }

        public String StoreFile
        {
            get { return StaticStoreFile; }
        }

        /// <summary>
        /// The static constructor runs once, before the first use of KeyStore, so the file path is
        /// fixed for the whole process.
        /// </summary>
        static KeyStore()
        {
            if (!string.IsNullOrEmpty(SqlConfig.DATA_DIR))
            {
                StaticStoreFile = Path.Combine(SqlConfig.DATA_DIR, DEFAULT_PATH);
            }
            else
            {
                StaticStoreFile = DEFAULT_PATH;
            }
        }

        public static void staticRecreate()
        {
            // The file is removed before create runs, so the new instance is built over a missing
            // file.
            if (File.Exists(StaticStoreFile))
            {
                File.Delete(StaticStoreFile);
            }
            create();
        }

        public void recreate()
        {
            staticRecreate();
        }

        private static void create()
        {
            instance = new KeyStore(StaticStoreFile);
        }

        protected static KeyStore instance;

        /// <summary>
        /// Creates the store on first read; later reads return the same object until staticRecreate
        /// replaces it.
        /// </summary>
        public static KeyStore Instance 
        {
            get
            {
                if (instance == null)
                    create();
                return instance; 
            }
        }        

        internal KeyStore(string path)
            : base(path, PassProvider.instance)
        {
        }

        public void cleanUp()
        {
            clearDb();
        }

        /// <summary>
        /// Every command taken through getCommand rewrites names and decrypts what it reads; schema
        /// code calls base.getCommand because it already works with hashed names.
        /// </summary>
        protected internal override IDbCommand getCommand()
        {
            return new KeyStoreEncryptedCommand(this);
        }

        /// <summary>
        /// Creates the table only when the hashed table name is absent. The placeholders {1} to {8}
        /// follow the order of the arguments, not the order of the constants, so COL_PASS fills {4}
        /// and COL_SECRET fills {5}.
        /// </summary>
        protected override void createDb()
        {
            byte[] xxx = PassProvider.InitOne;
            
            using (IDbCommand command = base.getCommand())
            {
                List<String> _actualTables = GetAllTables();
                String Table = EncryptingStream.hashString(TABLE_NAME, xxx);
                if (!tableExists(Table))
                {
                    CreateTable(_actualTables, command, Table, String.Format(
@"
                    CREATE TABLE {0}(
                        {1} varbinary(32) NOT NULL,
                        {2} varbinary(64) NOT NULL,
                        {3} varbinary(128) NOT NULL,
                        {4} varbinary(32) NOT NULL,
                        {5} varbinary(48) NOT NULL,
                        {6} varbinary(64) NOT NULL,
                        {7} varbinary(128) NOT NULL,
                        {8} varbinary(128) NOT NULL
                    );",
Table,
EncryptingStream.hashString(COL_DOC_ID, xxx),
EncryptingStream.hashString(COL_IV, xxx),
EncryptingStream.hashString(COL_KEY, xxx),
EncryptingStream.hashString(COL_PASS, xxx),
EncryptingStream.hashString(COL_SECRET, xxx),
EncryptingStream.hashString(COL_SEED, xxx),
EncryptingStream.hashString(COL_DRM, xxx),
EncryptingStream.hashString(COL_EPUB_ID, xxx)
));
                }
            }
        }

        protected override void fillDb()
        {
        }
              
        /// <summary>
        /// Passes the hashed name, which is the name createDb gave the table.
        /// </summary>
        protected override void clearDb()
        {
            clearTable(hashColumnName(TABLE_NAME));
        }
        
        /// <summary>
        /// It is a first run when sqlite_master holds no object with the hashed table name.
        /// ExecuteScalar returns an object, so the count is converted to long before the compare.
        /// </summary>
        protected override bool checkFirstRun()
        {
            String query = String.Format(@"select count(*) from sqlite_master where name='{0}'",
                EncryptingStream.hashString(TABLE_NAME, PassProvider.InitOne));
            using (IDbCommand command = base.getCommand())
            {
                command.CommandText = query;
                return Convert.ToInt64(command.ExecuteScalar()) == 0;
            }
        }

        /// <summary>
        /// These static helpers read the instance field, not Instance, so they never create the
        /// store; with no instance they throw NullReferenceException.
        /// </summary>
        protected internal static byte[] EncryptString(String s)
        {
            return instance.encryptString(s);
        }

        protected internal static String DecryptString(byte[] b)
        {
            return instance.decryptString(b);
        }

        protected internal static byte[] Encrypt(byte[] b)
        {
            return instance.encrypt(b);
        }

        protected internal static byte[] Decrypt(byte[] b)
        {
            return instance.decrypt(b);
        }

        /// <summary>
        /// Each getter forwards to the matching decrypting getter on the current instance.
        /// </summary>
        protected internal static Nullable<T> getEncryptedValueNullable<T>(IDataReader reader, string column)
            where T : struct            
        {
            return instance.getValueNullableEncrypted<T>(reader, column);
        }

        protected internal static Nullable<T> getEncryptedValueNullable<T>(object result)
            where T : struct
        {
            return instance.getValueNullableEncrypted<T>(result);
        }

        protected internal static T getEncryptedValue<T>(IDataReader reader, string column)
        {
            return instance.getValueEncrypted<T>(reader, column);
        }

        protected internal static T getEncryptedValue<T>(object result)
        {
            return instance.getValueEncrypted<T>(result);
        }
    }
}
