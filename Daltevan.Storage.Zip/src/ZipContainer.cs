/*
 * Presents a ZipArchive as a tree of files and directories. Caller paths are mapped onto entry
 * names under currentFileName, which is null for the archive root, and entries are returned as
 * ZippedFile or ZippedDirectory objects. A directory is either an explicit entry whose name ends
 * in a slash, or an implicit one taken from a file's name when no such entry exists; the implicit
 * set is computed once, when the object is built. In writable mode, sizes come from sizeMap, which
 * child directories share and which creation, save, rename and ZippedFile length updates keep
 * current. Creating, saving and deleting directories call CheckIsNotReadOnly before changing the
 * archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace Daltevan.Storage.Zip
{
    /// <summary>
    /// Derived types pick the entry prefix through one of the two constructors and get all
    /// IStorageContainer operations from this base.
    /// </summary>
    public abstract class ZipContainer : IStorageContainer
    {
        /// <summary>
        /// Used only by the fallback in ResolveDirectoryName, so that names with either separator
        /// can be cut.
        /// </summary>
        private static readonly char[] Slashes = new[] { '/', '\\' };

        /// <summary>
        /// The entry-name prefix with no trailing slash, which MapStorage puts in front of relative
        /// paths.
        /// </summary>
        protected readonly string currentFileName;
        protected readonly ZipArchive zip;
        protected readonly bool readOnly;
        protected readonly DateTimeOffset lastUpdate;
        /// <summary>
        /// Holds directory names without a trailing slash, such as "a/b", that no explicit
        /// directory entry covers.
        /// </summary>
        private readonly HashSet<string> implicitDirs;
        /// <summary>
        /// Keyed by entry FullName. It is protected so that new ZippedDirectory objects can be
        /// handed this same dictionary through an object initializer.
        /// </summary>
        protected Dictionary<string, long> sizeMap = new Dictionary<string, long>();

        protected const char Separator = '/';

        internal ZipContainer(ZipArchive zip, ZipArchiveEntry current, bool readOnly, DateTimeOffset lastUpdate)
        {
            this.zip = zip;
            // A null entry makes this container the archive root, so IsRoot is true.
            currentFileName = current?.FullName?.TrimEnd('/');
            this.readOnly = readOnly;
            this.lastUpdate = lastUpdate;
            // Computed from the entries present now; entries added later do not change this
            // object's set.
            implicitDirs = DetectImplicitDirs();
        }

        internal ZipContainer(ZipArchive zip, string dirName, bool readOnly, DateTimeOffset lastUpdate)
        {
            // An empty name would be indistinguishable from the root, whose prefix is null, so it
            // is rejected.
            if (string.IsNullOrEmpty(dirName)) throw new ArgumentNullException(nameof(dirName));
            this.zip = zip;
            currentFileName = dirName.TrimEnd('/');
            this.readOnly = readOnly;
            this.lastUpdate = lastUpdate;
            implicitDirs = DetectImplicitDirs();
        }

        /// <summary>
        /// Called by ZippedFile.UpdateRawLength so that the length of a written stream is visible
        /// to GetSize.
        /// </summary>
        internal void UpdateSize(string file, long size)
        {
            sizeMap[file] = size;
        }

        /// <summary>
        /// In writable mode GetSize throws for any entry missing here, so existing entries must be
        /// recorded before their sizes are read.
        /// </summary>
        protected void SetupLengthDictionary()
        {
            foreach (var entry in zip.Entries)
            {
                sizeMap[entry.FullName] = entry.Length;
            }
        }

        private HashSet<string> DetectImplicitDirs()
        {
            // Only file entries whose names contain a slash are considered, grouped by nesting
            // depth and taken shallowest first.
            var implicits = from e in zip.Entries
                            where !e.IsDirectory() && e.FullName.Any(c => c == '/')
                            group e by e.FullName.Count(c => c == '/') into g                            
                            orderby g.Key ascending
                            select g;

            var set = new HashSet<string>(StringComparer.InvariantCulture);

            foreach (var implicitLevel in implicits)
            {
                // Each distinct parent path in the group, with the platform separator turned back
                // into '/'. For "a/b/c.txt" this is "a/b"; "a" is added only if some file sits
                // directly in "a".
                var dirs = from l in implicitLevel
                           group l by ResolveDirectoryName(l.FullName).Replace(Path.DirectorySeparatorChar, '/') into g
                           select g.Key;

                foreach (string d in dirs.ToArray())
                {
                    // Explicit entries are compared without trailing slashes, so an existing
                    // "a/b/" entry keeps "a/b" out of the implicit set.
                    if (zip.Entries.Any(e => e.IsDirectory() && (e.FullName.TrimEnd('/') == d.TrimEnd('/'))))
                        continue;
                    set.Add(d);
                }
            }


            return set;
        }

        /// <summary>
        /// Path.GetDirectoryName can throw ArgumentException for characters it rejects. In that
        /// case the name is cut at its last slash, so "a/b/c.txt" gives "a/b", with separators in
        /// platform form.
        /// </summary>
        private static string ResolveDirectoryName(string fileName)
        {
            try
            {
                return Path.GetDirectoryName(fileName);
            }
            catch (ArgumentException)
            {
                var i = fileName.LastIndexOfAny(Slashes);
                if (i < 0)
                {
                    return fileName;
                }
                return fileName.Substring(0, i).Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
            }
        }

        internal bool IsRoot => currentFileName == null;

        /// <summary>
        /// Turns a caller path into a full entry name. Null becomes empty, rooted paths are
        /// rejected, "x/../" pairs are collapsed, and any "../" that is left is rejected before the
        /// prefix is added.
        /// </summary>
        internal string MapStorage(string path)
        {
            path = path ?? string.Empty;
            try
            {
                // The out-of-range error is rethrown unchanged. The filtered catch lets a path
                // through when the rooted check fails with an invalid-path-characters
                // ArgumentException.
                if (Path.IsPathRooted(path)) throw new ArgumentOutOfRangeException(nameof(path), path, "path must be relative");
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
            catch (ArgumentException exc) when (exc.StackTrace.ToLower().Contains("invalidpathchars"))
            {
                //ok, nevermind
            }
            
            Match m;
            //eliminate dir up references
            do
            {
                // Each pass removes one name followed by a parent reference. With "a/b/../c.txt",
                // "b/../" is removed to give "a/c.txt"; with a prefix of "docs" the result is
                // "docs/a/c.txt".
                m = Regex.Match(path, "[^/\\.\\\\]+[/\\\\]\\.\\.[/\\\\]");
                if (m.Success)
                {
                    path = path.Remove(m.Index, m.Length);
                }
            } while (m.Success);
            // A leading "../" has no name before it to cancel against, so it survives the loop and
            // ends up here.
            if (path.Contains("../") || path.Contains("..\\")) throw new ArgumentOutOfRangeException(nameof(path), path, "not supported path with dir up operator");

            if (currentFileName == null) return path;
            return $"{currentFileName}{Separator}{path}";
        }

        /// <summary>
        /// Converts '/' to the platform separator; null or empty gives an empty string.
        /// </summary>
        internal static string Fix(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            if (Path.DirectorySeparatorChar == '/') return path;
            return path.Replace('/', Path.DirectorySeparatorChar);
        }

        protected long GetSize(ZipArchiveEntry entry)
        {
            // A read-only archive cannot change, so the entry's own Length is used and sizeMap is
            // not consulted.
            if (readOnly) return entry.Length;
            if (!sizeMap.TryGetValue(entry.FullName, out var len)) throw new InvalidOperationException($"the size of {entry.FullName} is unknown");
            return len;
        }

        //helper to convert a zip entry to file or null if it is a directory
        private ZippedFile ConverToFile(ZipArchiveEntry entry)
        {
            if (entry == null) return null;
            if (entry.IsDirectory()) return null;
            // Returns null for a missing entry or a directory entry, so callers treat null as "no
            // such file".
            long len = GetSize(entry);

            return new ZippedFile(this, entry, len, readOnly);
        }

        //helper to convert a zip entry to directory or null if it is a file
        //it is used in the situation when a zip file may contain explicit dir entries 
        private ZippedDirectory ConvertToDir(ZipArchiveEntry entry, string path)
        {
            if (entry == null)
            {
                // GetDirectory passes names ending in '/', while the set holds them without one,
                // so both forms are checked.
                if (implicitDirs.Contains(path) || implicitDirs.Contains(path.TrimEnd('/')))
                {
                    // An implicit directory has no entry of its own, so its last update is the
                    // newest LastWriteTime among the entries under it.
                    return new ZippedDirectory(zip, path, readOnly, zip.Entries.Where(e => e.FullName.StartsWith(path.TrimEnd('/') + Separator)).Max(e => e.LastWriteTime)) {sizeMap = sizeMap};
                }
                return null;
            }
            if (!entry.IsDirectory()) return null;
            return new ZippedDirectory(entry, readOnly, entry.LastWriteTime) { sizeMap = sizeMap };
        }

        /// <summary>
        /// Yields null when the mapped name is missing or names a directory entry.
        /// </summary>
        IStorageFile IStorageContainer.GetFile(string path)
        {
            path = MapStorage(path);
            return ConverToFile(zip.GetEntry(path));
        }

        private ZippedDirectory GetDirectory(string path, out string properPath)
        {
            properPath = Fix(path);
            properPath = MapStorage(path);
            // Ensures a trailing slash, so "docs/a" becomes "docs/a/" and matches an explicit
            // directory entry. An empty path at the root gives "/", which is why the listing
            // methods handle that case before calling this.
            if (properPath == string.Empty || properPath[properPath.Length - 1] != '/') properPath += "/";
            return ConvertToDir(zip.GetEntry(properPath), properPath);
        }

        IStorageDirectory IStorageContainer.GetDirectory(string path)
        {
            return GetDirectory(path, out _);
        }

        /// <summary>
        /// Throws if the directory is not found, and returns only the files that sit directly in
        /// it.
        /// </summary>
        IEnumerable<IStorageFile> IStorageContainer.ListFiles(string path)
        {
            //special case, removing the "path" and listing the contents of the zipped file
            if (string.IsNullOrEmpty(path) && IsRoot)
            {
                return GetTopLevelFiles();
            }

            var dir = GetDirectory(path, out var _);
            if (dir == null) throw new ArgumentException($"Directory {path} does not exist", nameof(path));

            return GetFiles(dir);
        }

        private List<IStorageFile> GetFiles(ZippedDirectory dir)
        {
            // Keeps files whose parent equals the directory path. For dir "a/b", "a/b/c.txt" is
            // kept but "a/b/d/e.txt" is not.
            return (from e in zip.Entries
                    where !e.IsDirectory() && dir.Path == Path.GetDirectoryName(e.FullName).Replace(Path.DirectorySeparatorChar, '/')
                    select ConverToFile(e)).ToList<IStorageFile>();
        }

        private List<IStorageDirectory> GetDirectories(ZippedDirectory dir)
        {
            // Explicit directory entries are compared after their trailing slash is trimmed;
            // implicit directories directly under dir.Path are appended after them.
            return (from e in zip.Entries
                    where e.IsDirectory() && dir.Path == Path.GetDirectoryName(e.FullName.TrimEnd('/')).Replace(Path.DirectorySeparatorChar, '/')
                    select ConvertToDir(e, e.FullName))
                    .Concat(from p in implicitDirs
                            where dir.Path == Path.GetDirectoryName(p).Replace(Path.DirectorySeparatorChar, '/')
                            select ConvertToDir(null, p)).ToList<IStorageDirectory>();
        }

        private void CheckIsNotReadOnly()
        {
            if (readOnly) throw new InvalidOperationException("zip was opened in read only mode");
        }

        /// <summary>
        /// Walks the prefixes "a/", "a/b/" and so on from the archive root, creating each missing
        /// directory entry with a recorded size of 0. It returns the deepest one.
        /// </summary>
        private ZippedDirectory CreateDirs(string[] dirs)
        {
            CheckIsNotReadOnly();
            var path = string.Empty;
            ZipArchiveEntry entry = null;
            foreach (var dir in dirs)
            {
                path += $"{dir}/"; //ziparchives always use unix separators
                entry = zip.GetEntry(path);
                if (entry == null)
                {
                    entry = zip.CreateEntry(path);
                    sizeMap[path] = 0;
                    
                }
            }
            return ConvertToDir(entry, entry.FullName);
        }

        /// <param name="forceCreate">If true, an exception is thrown if dir exists</param>
        private IStorageDirectory CreateDir(string path, bool forceCreate = true)
        {
            // properPath already carries this container's prefix and a trailing slash.
            var dir = GetDirectory(path, out var properPath);

            if (dir != null)
            {
                if (forceCreate) throw new ArgumentException($"Directory {path} already exists", nameof(path));
                return dir;
            }

            // Splitting the full mapped name means CreateDirs rebuilds the chain from the archive
            // root, including the prefix's own levels.
            var dirs = properPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);

            return CreateDirs(dirs);
        }

        private void DeleteFile(string path)
        {
            // ConverToFile returns null for directory entries, so a directory path is reported as
            // a missing file.
            var file = ConverToFile(zip.GetEntry(MapStorage(path)));
            if (file == null)
            {
                throw new ArgumentException($"File {path} does not exist", nameof(path));
            }
            file.Entry.Delete();
        }

        private ZippedFile CreateFile(string path)
        {
            CheckIsNotReadOnly();
            // Rejects an existing file before any parent directories are created.
            if (ConverToFile(zip.GetEntry(MapStorage(path))) != null) throw new ArgumentOutOfRangeException(nameof(path), path, $"File {path} already exists");

            path = MapStorage(path);
            var parts = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            ZipArchiveEntry entry;
            // A path with at least one folder part gets explicit directory entries for all its
            // parents, so they become real entries rather than implicit ones.
            if (parts.Length > 1)
            {
                var dirs = parts.Take(parts.Length - 1).ToArray();
                CreateDirs(dirs);
            }
            entry = zip.CreateEntry(path);
            // A new entry has no content yet, so its size starts at 0 for GetSize.
            sizeMap[path] = 0;
            return ConverToFile(entry);
        }

        private bool Exists(string path)
        {
            // Matches the exact mapped name only, so an implicit directory, or a directory given
            // without its trailing slash, is not found.
            return zip.GetEntry(MapStorage(path)) != null;
        }

        IEnumerable<IStorageItem> IStorageContainer.ListAll(string path)
        {
            // Directories are listed before files, both at the root and inside a directory.
            var items = new List<IStorageItem>();
            if (string.IsNullOrEmpty(path) && IsRoot)
            {
                items.AddRange(GetTopLevelDirs());
                items.AddRange(GetTopLevelFiles());
                return items;
            }
            var dir = GetDirectory(path, out var _);
            if (dir == null) throw new ArgumentException($"Directory {path} does not exist", nameof(path));
            items.AddRange(GetDirectories(dir));
            items.AddRange(GetFiles(dir));

            return items;
        }

        private List<IStorageDirectory> GetTopLevelDirs()
        {
            // At the root, an explicit top-level directory has one slash, as in "a/", while an
            // implicit one has none, as in "a".
            var dirs = (from e in zip.Entries
                        where e.IsDirectory() && e.FullName.Count(c => c == '/') == 1
                        select ConvertToDir(e, e.FullName)).ToList<IStorageDirectory>();
           
             var dirs2 = (from path in implicitDirs
                          where path.Count(c => c == '/') == 0
                          select ConvertToDir(null, path)).ToArray();

             dirs.AddRange(dirs2);

            return dirs;
        }

        private List<IStorageFile> GetTopLevelFiles()
        {
            // Top-level files are the entries with no slash in their names.
            return (from e in zip.Entries
                    where !e.IsDirectory() && e.FullName.Count(c => c == '/') == 0
                    select ConverToFile(e)).ToList<IStorageFile>();
        }

        IEnumerable<IStorageDirectory> IStorageContainer.ListDirectories(string path)
        {
            if (string.IsNullOrEmpty(path) && IsRoot)
            {
                return GetTopLevelDirs();
            }

            var dir = GetDirectory(path, out var _);
            if (dir == null) throw new ArgumentException($"Directory {path} does not exist", nameof(path));
            return GetDirectories(dir);
        }

        IStorageDirectory IStorageContainer.CreateDirectory(string path)
        {
            // forceCreate defaults to true, so an existing directory makes this throw.
            return CreateDir(path);
        }

        IStorageDirectory IStorageContainer.GetOrCreateDirectory(string path)
        {
            // With forceCreate false, an existing directory is returned as it is.
            return CreateDir(path, false);
        }

        void IStorageContainer.DeleteDirectory(string path)
        {
            CheckIsNotReadOnly();

            var dir = GetDirectory(path, out var _);
            if (dir == null) throw new ArgumentException($"Directory {path} does not exist", nameof(path));
            // The prefix "a/" also matches the directory's own explicit entry, so that entry is
            // removed along with its contents.
            foreach (var entry in zip.Entries.Where(e => e.FullName.StartsWith(dir.Path.TrimEnd('/') + "/")).ToArray())
            { //copy to avoid concurrent updates
                entry.Delete();
            }
        }

        IStorageDirectory IStorageContainer.RenameDirectory(string oldPath, string newPath)
        {
            var dir = GetDirectory(oldPath, out var _);
            if (dir == null) throw new ArgumentException($"Directory {oldPath} does not exist", nameof(oldPath));
            // newProperPath comes back mapped and slash-terminated, which is the form Rename
            // expects for a directory.
            if (GetDirectory(newPath, out var newProperPath) != null) throw new ArgumentException($"Directory {newPath} already exists", nameof(newPath));
            var newEntry = Rename(dir.Dir, newProperPath);
            return ConvertToDir(newEntry, newEntry.FullName);
        }

        void IStorageContainer.DeleteFile(string path)
        {
            DeleteFile(path);

        }

        /// <summary>
        /// Moves one file entry, or a directory entry and everything under it. Each entry is copied
        /// to a name with the new prefix, its size record is moved, and the old entry is deleted;
        /// the entry now at newPath is returned.
        /// </summary>
        private ZipArchiveEntry Rename(ZipArchiveEntry old, string newPath)
        {
            //move single file or dir and its content:
            foreach (var entry in zip.Entries.Where(e => e.FullName == old.FullName || (old.IsDirectory() && e.FullName.StartsWith(old.FullName))).ToArray())
            {
                // Old "a/" to new "b/" turns "a/x/y.txt" into "b/x/y.txt"; for a single file the
                // suffix is empty.
                var next = newPath + entry.FullName.Substring(old.FullName.Length);
                var tgt = zip.CreateEntry(next);
                using (var stream = tgt.Open())
                {
                    using (var src = entry.Open())
                    {
                        src.CopyTo(stream);
                    }
                }
                // The copied size is recorded under the new name before the old record is dropped.
                sizeMap[tgt.FullName] = sizeMap[entry.FullName];

                sizeMap.Remove(entry.FullName);
                entry.Delete();
            }

            return zip.GetEntry(newPath);
        }

        IStorageFile IStorageContainer.RenameFile(string oldPath, string newPath)
        {
            ZippedFile file = ConverToFile(zip.GetEntry(MapStorage(oldPath)));
            if (file == null) throw new ArgumentException($"File {oldPath} does not exist", nameof(oldPath));
            newPath = MapStorage(newPath);
            // A directory at the new name does not block the rename, because ConverToFile returns
            // null for it.
            if (ConverToFile(zip.GetEntry(newPath)) != null) throw new ArgumentException($"File {newPath} already exists", nameof(newPath));
            var rname = Rename(file.Entry, newPath);
            return ConverToFile(rname);
        }

        IStorageFile IStorageContainer.CreateFile(string path)
        {
            // Unlike other operations, an empty path is rejected here before MapStorage is
            // reached.
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            return CreateFile(path);
        }


        IStorageFile IStorageContainer.SaveStream(string path, Stream inputStream)
        {
            CheckIsNotReadOnly();
            if (inputStream == null) throw new ArgumentNullException(nameof(inputStream));
            if (!inputStream.CanRead) throw new ArgumentException("stream must be readable", nameof(inputStream));
            // Exists maps the path itself, so the check runs on the same full name that is used
            // below.
            if (Exists(path)) throw new ArgumentOutOfRangeException(nameof(path), path, $"File {path} already exists");
            path = MapStorage(path);

            var entry = zip.CreateEntry(path);
            using (var output = entry.Open())
            {
                inputStream.CopyTo(output);
            }
            // The input's Length is read after copying and recorded as the entry size, so the
            // stream must support Length.
            sizeMap[path] = inputStream.Length;
            return ConverToFile(entry);
        }

        bool IStorageContainer.FileExists(string path)
        {
            return Exists(path);
        }

        bool IStorageContainer.DirectoryExists(string path)
        {
            // Counts both explicit and implicit directories, because GetDirectory goes through
            // ConvertToDir.
            return GetDirectory(path, out _) != null;
        }
    }
}
