// Stand-in for the product's book service (stubs/Server): the books it serves, read from a folder
// of EPUB and MOBI files with their metadata taken from the files themselves.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Daltevan.Storage.Zip;
using Ralmetra.Core.Epub;
using Ralmetra.Core.MobiSlim;

namespace StubServer
{
    public sealed class Book
    {
        public long Id { get; set; }
        public string File { get; set; }
        public long Version { get; set; }
        public long Length { get; set; }
        public DateTime Modified { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsMobi => !System.IO.Path.GetExtension(File).Equals(".epub", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Scans the books folder; each file keeps its id across runs (state file), and a changed file
    /// gets the next version.
    /// </summary>
    public sealed class Library
    {
        private static readonly string[] Extensions = { ".epub", ".mobi", ".azw", ".azw3" };

        private readonly string _folder;
        private readonly ServerState _state;

        public Library(string folder, ServerState state)
        {
            _folder = folder;
            _state = state;
        }

        public IReadOnlyList<Book> Books
        {
            get
            {
                lock (_state)
                {
                    return _state.Books.ToList();
                }
            }
        }

        public Book Find(long id) => Books.FirstOrDefault(b => b.Id == id);

        public string PathOf(Book book) => System.IO.Path.Combine(_folder, book.File);

        public void Scan()
        {
            var files = Directory.EnumerateFiles(_folder)
                .Where(f => Extensions.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal);

            lock (_state)
            {
                foreach (string path in files)
                {
                    var info = new FileInfo(path);
                    var book = _state.Books.FirstOrDefault(b => b.File == info.Name);
                    if (book == null)
                    {
                        book = new Book { Id = _state.NextBookId++, File = info.Name };
                        _state.Books.Add(book);
                    }
                    else if (book.Length == info.Length && book.Modified == info.LastWriteTimeUtc)
                    {
                        continue;
                    }

                    book.Version++;
                    book.Length = info.Length;
                    book.Modified = info.LastWriteTimeUtc;
                    (book.Title, book.Author) = ReadMetadata(path, book.IsMobi);
                }

                _state.Books.RemoveAll(b => !File.Exists(PathOf(b)));
                _state.Save();
            }
        }

        private static (string Title, string Author) ReadMetadata(string path, bool isMobi)
        {
            try
            {
                return isMobi ? ReadMobi(path) : ReadEpub(path);
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is EpubStructureException || e is Ralmetra.Core.MobiSlim.Exceptions.SlimMobiException)
            {
                Console.Error.WriteLine($"{path}: no metadata ({e.Message})");
                return (System.IO.Path.GetFileNameWithoutExtension(path), null);
            }
        }

        private static (string, string) ReadMobi(string path)
        {
            using var stream = File.OpenRead(path);
            var header = SlimMobiFile.Load(stream).PrimaryHeader;
            return (header.ReadTitle(), header.ReadAuthor());
        }

        /// <summary>Title and authors from the book's OPF, read by 034's EpubStructure.</summary>
        private static (string, string) ReadEpub(string path)
        {
            using var zip = ZipFile.OpenRead(path);
            using var storage = new ZipStorage(zip);
            using var epub = new EpubStructure(storage);
            return (epub.Meta.Title, epub.Meta.Author);
        }
    }
}
