// Stand-in for the product's book service (stubs/Server): the books it serves, read from a folder
// of EPUB and MOBI files with their metadata taken from the files themselves, and its audiobooks:
// each folder audio/<id> of the books folder (<id> a number, the audiobook's id) holding the
// chapters 0.mp3, 1.mp3, … and, if it likes, an audiobook.json with its Title, Author, Lector,
// Chapters (their titles) and Ebook (the file name of the EPUB beside it that it reads: the two
// make a synchrobook).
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

        /// <summary>An audiobook's playing time, its chapters' together.</summary>
        public long DurationMs { get; set; }

        /// <summary>The other half of a synchrobook: an EPUB's audiobook, or an audiobook's EPUB.</summary>
        public long? LinkedId { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsAudio => File.StartsWith(Library.AudioFolder + "/", StringComparison.Ordinal);

        [Newtonsoft.Json.JsonIgnore]
        public bool IsEpub => System.IO.Path.GetExtension(File).Equals(".epub", StringComparison.OrdinalIgnoreCase);

        [Newtonsoft.Json.JsonIgnore]
        public bool IsMobi => !IsAudio && !IsEpub;
    }

    /// <summary>What an audiobook's audiobook.json may say; what it leaves out is taken from the files.</summary>
    public sealed class AudiobookInfo
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public string Lector { get; set; }
        public string Ebook { get; set; }
        public string[] Chapters { get; set; } = Array.Empty<string>();
    }

    /// <summary>
    /// Scans the books folder; each file keeps its id across runs (state file), and a changed file
    /// gets the next version.
    /// </summary>
    public sealed class Library
    {
        private static readonly string[] Extensions = { ".epub", ".mobi", ".azw", ".azw3" };

        /// <summary>The books folder's folder of audiobooks, one folder audio/&lt;id&gt; each.</summary>
        public const string AudioFolder = "audio";

        private const string AudiobookInfoFile = "audiobook.json";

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

        /// <summary>An audiobook's chapter files, 0.mp3 on while they follow each other.</summary>
        public IReadOnlyList<FileInfo> ChaptersOf(Book book) => Enumerable.Range(0, int.MaxValue)
            .Select(index => new FileInfo(System.IO.Path.Combine(PathOf(book), index + ".mp3")))
            .TakeWhile(file => file.Exists)
            .ToList();

        public AudiobookInfo InfoOf(Book book)
        {
            string path = System.IO.Path.Combine(PathOf(book), AudiobookInfoFile);
            return File.Exists(path) ? Newtonsoft.Json.JsonConvert.DeserializeObject<AudiobookInfo>(File.ReadAllText(path)) ?? new AudiobookInfo() : new AudiobookInfo();
        }

        public void Scan()
        {
            var files = Directory.EnumerateFiles(_folder)
                .Where(f => Extensions.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal);
            string audio = System.IO.Path.Combine(_folder, AudioFolder);
            var audiobookIds = (Directory.Exists(audio) ? Directory.EnumerateDirectories(audio) : Enumerable.Empty<string>())
                .Select(System.IO.Path.GetFileName)
                .Where(name => long.TryParse(name, out long id) && id > 0 && File.Exists(System.IO.Path.Combine(audio, name, "0.mp3")))
                .Select(long.Parse)
                .ToHashSet();

            lock (_state)
            {
                foreach (string path in files)
                {
                    var info = new FileInfo(path);
                    var book = _state.Books.FirstOrDefault(b => b.File == info.Name);
                    if (book == null)
                    {
                        // An audiobook's folder holds its id: a new book takes the next that none has.
                        while (audiobookIds.Contains(_state.NextBookId) || _state.Books.Any(b => b.Id == _state.NextBookId))
                        {
                            _state.NextBookId++;
                        }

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

                foreach (long id in audiobookIds.OrderBy(id => id))
                {
                    ScanAudiobook(id);
                }

                _state.Books.RemoveAll(b => b.IsAudio ? !audiobookIds.Contains(b.Id) : !File.Exists(PathOf(b)));
                Link();
                _state.Save();
            }
        }

        /// <summary>An audiobook folder: its chapters' size and playing time, its names from audiobook.json or its EPUB.</summary>
        private void ScanAudiobook(long id)
        {
            string folder = AudioFolder + "/" + id;
            var book = _state.Books.FirstOrDefault(b => b.Id == id);
            if (book != null && book.File != folder)
            {
                Console.Error.WriteLine($"{folder}: the id is the book {book.File}'s; the folder is left out");
                return;
            }

            if (book == null)
            {
                book = new Book { Id = id, File = folder };
                _state.Books.Add(book);
            }

            var files = ChaptersOf(book).Concat(new[] { new FileInfo(System.IO.Path.Combine(PathOf(book), AudiobookInfoFile)) }).Where(f => f.Exists).ToList();
            long length = files.Sum(f => f.Length);
            DateTime modified = files.Max(f => f.LastWriteTimeUtc);
            if (book.Length == length && book.Modified == modified)
            {
                return;
            }

            book.Version++;
            book.Length = length;
            book.Modified = modified;
            book.DurationMs = (long)ChaptersOf(book).Sum(file => Mp3Duration(file.FullName).TotalMilliseconds);
        }

        /// <summary>Each audiobook that names an EPUB of the folder and that EPUB point at each other; titles follow the EPUB's where the audiobook names none.</summary>
        private void Link()
        {
            foreach (var book in _state.Books)
            {
                book.LinkedId = null;
            }

            foreach (var audiobook in _state.Books.Where(b => b.IsAudio).ToList())
            {
                var info = InfoOf(audiobook);
                var ebook = _state.Books.FirstOrDefault(b => !b.IsAudio && b.File == info.Ebook);
                if (ebook != null)
                {
                    audiobook.LinkedId = ebook.Id;
                    ebook.LinkedId = audiobook.Id;
                }

                audiobook.Title = info.Title ?? ebook?.Title ?? "Audiobook " + audiobook.Id;
                audiobook.Author = info.Author ?? ebook?.Author;
            }
        }

        /// <summary>An MP3 file's playing time: its audio bytes at the bitrate of its first frame, as the player's decoder takes it.</summary>
        public static TimeSpan Mp3Duration(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            if (!Un4seen.Bass.MpegHeader.TryRead(data, data.Length, out long audioStart, out int bitrate, out _, out _))
            {
                throw new InvalidDataException(path + ": no MPEG audio frame");
            }

            return TimeSpan.FromSeconds((data.Length - audioStart) * 8.0 / bitrate);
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

        /// <summary>Title and authors from the book's OPF, read by Ralmetra.Core.Epub's EpubStructure.</summary>
        private static (string, string) ReadEpub(string path)
        {
            using var zip = ZipFile.OpenRead(path);
            using var storage = new ZipStorage(zip);
            using var epub = new EpubStructure(storage);
            return (epub.Meta.Title, epub.Meta.Author);
        }
    }
}
