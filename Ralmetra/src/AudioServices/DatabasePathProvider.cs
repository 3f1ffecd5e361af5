using System.IO;
using Android.Content;
using Ralmetra.Mobile.AudioPlayer;

namespace Ralmetra.AudioServices
{
    /// <summary>
    /// The audiobooks' SQLite database (tables of contents and audio content) in the app's private
    /// "db" directory, which Android creates if it is missing; Ralmetra.Droid's DroidDatabasePathProvider keeps
    /// the app's Realm file in the same directory.
    /// </summary>
    public class DatabasePathProvider : IDatabasePathProvider
    {
        private const string DatabaseDirectory = "db";
        private const string DbFileName = "synchrobook.db";

        public DatabasePathProvider(Context context)
        {
            DirPath = context.GetDir(DatabaseDirectory, FileCreationMode.Private).AbsolutePath;
        }

        protected string DirPath { get; }

        public string GetDatabasePath()
        {
            return Path.Combine(DirPath, DbFileName);
        }
    }
}
