/*
 * Exposes the reader's configuration through a static entry point that hands out
 * SqlConfig.Instance. It also reports whether conf.db3 exists in SqlConfig.DATA_DIR and records
 * when Initialize last ran. The parameterless Initialize stamps LastApplicationRun with the local
 * time, reads Instance and returns whether it is non-null. The overload taking a flag first clears
 * SqlConfig.instance and then follows the same path.
 */
namespace Ralmetra.Reader.Db
{
    using System;
    using System.IO;

    using Ralmetra.Reader.Db.Sql;

    /// <summary>Reprezentuje konfigurację przechowującą informacje o konfiguracji czytnika.</summary>
    public static class Config
    {

        public const String SERVER_HOST_DEV = "beta.bookservice.example";
        public const Int32 SERVER_PORT_DEV = 9300;
        public const String SERVER_HOST_REL = "sync.bookservice.example";
        public const Int32 SERVER_PORT_REL = 8000;

        internal const String DEFAULT_ITEM_ICON_EXTENSION = ".jpg";

        #region unkosherr

        /// <summary>Zwraca obiekt konfiguracji.</summary>
        public static IConfig Instance
        {
            get { return SqlConfig.Instance; }
        }

        public static Boolean DatabaseFileExists
        {
            get { return File.Exists(Path.Combine(SqlConfig.DATA_DIR, "conf.db3")); }
        }

        public static DateTime LastApplicationRun
        {
            get;
            private set;
        }

        public static Boolean Initialize( Boolean force )
        {

            if ( SqlConfig.instance != null )
            {
                SqlConfig.instance = null;
            }

            return Config.Initialize();
        }


        public static Boolean Initialize()
        {
            LastApplicationRun = DateTime.Now;
            return Instance != null;
        }

        #endregion

    }
}
