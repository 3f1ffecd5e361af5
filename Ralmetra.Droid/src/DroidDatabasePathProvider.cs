/*
 * Supplies the path of the Realm database file inside the directory given by the base class, and
 * checks whether that file exists.
 */
using Android.Content;
using Android.OS;
using Environment = System.Environment;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Core.Utils.Client.Extensions;
using System;
using System.IO;

namespace Ralmetra.Droid {
    public class DroidDatabasePathProvider : Ralmetra.AudioServices.DatabasePathProvider, IDatabasePathProvider {
        private const string DbFileName = "lgm.realm";
        /// <summary>
        /// Static, so the last result is shared by every caller.
        /// </summary>
        private static bool _databaseExists;
        public static IDatabasePathProvider Instance => LazyInstance.Value;

        private static readonly Lazy<IDatabasePathProvider> LazyInstance = new Lazy<IDatabasePathProvider>(
            () => new DroidDatabasePathProvider());

        private DroidDatabasePathProvider() : base(global::Android.App.Application.Context) {
        }

        public string ProvideDbPath() {
            return Path.Combine(DirPath, DbFileName);
        }

        /// <summary>
        /// With cached set to true, a file found earlier is trusted without touching the disk. A
        /// false stored result, or cached set to false, always checks the file again and updates
        /// the stored value.
        /// </summary>
        public bool DatabaseExists(bool cached = false) {
            if (cached && _databaseExists) {
                return true;
            }

            _databaseExists = File.Exists(ProvideDbPath());
            return _databaseExists;
        }
    }
}
