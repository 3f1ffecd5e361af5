// Stand-in for the product's book service (stubs/Server): the audiobook calls. The list's items
// carry an audiobook's playing time and voice, and the halves of a synchrobook name each other; the
// core answers a chapter with a link to its file, served at /audio/<audiobook id>/<file index> from
// the books folder's audio/<audiobook id>/<file index>.mp3, and a synchrobook's audio mapping with a
// link to /audio/<audiobook id>/mapping; the catalogue's audio-toc/ call links /audio/<audiobook id>/toc.
// Both are zip files of one entry: the chapter list as JSON (title, size, duration), and the mapping
// in Ralmetra.Core's stored form, the audio read at an even pace over the EPUB's spine.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Daltevan.Storage.Zip;
using Newtonsoft.Json;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Requests.Audio;
using Ralmetra.Core.Comm.Packets.Responses.Audio;
using Ralmetra.Core.Epub;

namespace StubServer
{
    public sealed partial class BookServer
    {
        private const string AudioPath = "/audio/";
        private const string TocFile = "toc";
        private const string MappingFile = "mapping";

        /// <summary>Where a chapter's file stands: audio/&lt;audiobook id&gt;/&lt;file index&gt;.mp3 in the books folder.</summary>
        public string AudioFileOf(long audiobookId, int fileIndex) =>
            Path.Combine(Path.GetDirectoryName(State.Path), Library.AudioFolder, audiobookId.ToString(), fileIndex + ".mp3");

        private Packet AudioFileLink(AudioFileRequest request)
        {
            var file = new FileInfo(AudioFileOf(request.AudiobookId, request.FileIndex));
            if (!file.Exists)
            {
                throw new CoreError(Errors.ERR_UNKNOWN_DOC);
            }

            return new AudioFileResponse
            {
                AudiobookId = request.AudiobookId,
                FileIndex = request.FileIndex,
                Url = $"http://{Address}{AudioPath}{request.AudiobookId}/{request.FileIndex}",
                DownloadSize = file.Length,
            };
        }

        /// <summary>An audiobook's playing time and voice; an EPUB read by an audiobook names it, with its playing time.</summary>
        private void DescribeAudio(UnlimitedDocumentListItem item, Book book)
        {
            var linked = book.LinkedId is long id ? Library.Find(id) : null;
            if (book.IsAudio)
            {
                item.AudioDuration = TimeSpan.FromMilliseconds(book.DurationMs);
                item.AudioVoiceName = Library.InfoOf(book).Lector;
                if (linked != null)
                {
                    item.LinkedEbookId = linked.Id;
                }
            }
            else if (linked != null)
            {
                item.LinkedAudioId = linked.Id;
                item.HasSyncedAudio = true;
                item.SyncedAudioDuration = TimeSpan.FromMilliseconds(linked.DurationMs);
                item.SyncedAudioVoiceName = Library.InfoOf(linked).Lector;
            }
        }

        /// <summary>A synchrobook's mapping: only for the EPUB the audiobook reads, in the version the app holds.</summary>
        private Packet AudioMapping(AudioMappingRequest request)
        {
            var audiobook = Library.Find(request.AudiobookId);
            var ebook = Library.Find(request.EbookId);
            if (audiobook == null || !audiobook.IsAudio || ebook == null || audiobook.LinkedId != ebook.Id)
            {
                throw new CoreError(Errors.ERR_UNKNOWN_DOC);
            }

            if (request.EbookVersion != ebook.Version)
            {
                throw new CoreError(Errors.ERR_INVALID_DOC_VERSION);
            }

            return new AudioMappingResponse
            {
                AudiobookId = audiobook.Id,
                EbookId = ebook.Id,
                EbookVersion = ebook.Version,
                MappingId = audiobook.Id,
                IsDefaultMapping = true,
                VoiceName = Library.InfoOf(audiobook).Lector,
                AudioDuration = TimeSpan.FromMilliseconds(audiobook.DurationMs),
                Url = $"http://{Address}{AudioPath}{audiobook.Id}/{MappingFile}",
                DownloadSize = Mapping(ebook, audiobook).Length,
            };
        }

        /// <summary>The chapters as Ralmetra.Core takes them: index, title (audiobook.json's, else its number), size, playing time.</summary>
        private List<Mp3Data> Chapters(Book audiobook)
        {
            var titles = Library.InfoOf(audiobook).Chapters ?? Array.Empty<string>();
            return Library.ChaptersOf(audiobook).Select((file, index) => new Mp3Data(index)
            {
                Title = index < titles.Length ? titles[index] : (index + 1).ToString(),
                Size = file.Length,
                Duration = Library.Mp3Duration(file.FullName),
            }).ToList();
        }

        /// <summary>The chapter list that the app's audio-toc call unpacks: a JSON array of title, size and duration.</summary>
        private byte[] Toc(Book audiobook) => Zip(TocFile + ".json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(
            Chapters(audiobook).Select(chapter => new { t = chapter.Title, s = chapter.Size, d = chapter.Duration }))));

        /// <summary>
        /// The mapping in Ralmetra.Core's stored form (OptimizedAudioMeta): the audio read at an even pace over the
        /// text of the EPUB's spine, each chapter anchored at its first second, where it reaches each
        /// next spine file and at each second between.
        /// </summary>
        private byte[] Mapping(Book ebook, Book audiobook)
        {
            var spine = SpineOf(ebook);
            var chapters = Chapters(audiobook);
            var meta = new AudioMeta(spine, Library.InfoOf(audiobook).Lector ?? audiobook.Author ?? audiobook.Title, false);
            double textLength = spine.Sum(file => (long)file.Length), total = chapters.Sum(chapter => chapter.Duration.TotalSeconds);
            var starts = spine.Select((file, index) => (double)spine.Take(index).Sum(before => (long)before.Length)).ToArray();

            MappedEpubPosition At(double second, int time)
            {
                double offset = Math.Min(textLength - 1, textLength * second / total);
                int index = Array.FindLastIndex(starts, start => start <= offset);
                int position = (int)(offset - starts[index]);
                return new MappedEpubPosition(new EpubPosition { chapterIndex = (short)index, position = position }, time,
                    (int)((long)spine[index].WordCount * position / spine[index].Length));
            }

            double from = 0;
            foreach (var chapter in chapters)
            {
                double to = from + chapter.Duration.TotalSeconds;
                var anchors = new List<MappedEpubPosition> { At(from, 0) };
                var times = new HashSet<int> { 0 };
                var places = new HashSet<(short, int)> { (anchors[0].Position.chapterIndex, anchors[0].Position.position) };
                // The spine files' starts first, then each second of the chapter whose time and text are not taken.
                foreach (double start in starts.Skip(1).Select(start => start * total / textLength).Where(second => second > from && second < to)
                    .Concat(Enumerable.Range(1, (int)Math.Ceiling(to - from) - 1).Select(second => from + second)))
                {
                    var anchor = At(start, (int)Math.Round(start - from));
                    if (times.Add(anchor.Time) && places.Add((anchor.Position.chapterIndex, anchor.Position.position)))
                    {
                        anchors.Add(anchor);
                    }
                }

                meta.AddAudioFileSync(chapter, anchors);
                from = to;
            }

            using var stored = new MemoryStream();
            OptimizedAudioMeta.Store(meta, stored);
            return Zip(MappingFile, stored.ToArray());
        }

        /// <summary>Each spine file's length in bytes (the reader's positions count them) and its words.</summary>
        private SpineFileInfo[] SpineOf(Book ebook)
        {
            using var zip = ZipFile.OpenRead(Library.PathOf(ebook));
            using var storage = new ZipStorage(zip);
            using var epub = new EpubStructure(storage);
            return epub.GetSpine().Select(item =>
            {
                using var reader = new StreamReader(zip.GetEntry(item.ArchivePath).Open(), Encoding.UTF8);
                string html = reader.ReadToEnd();
                int length = Math.Max(1, Encoding.UTF8.GetByteCount(html));
                return new SpineFileInfo(Math.Min(length, Regex.Matches(Regex.Replace(html, "<[^>]*>", " "), @"\w+").Count), length);
            }).ToArray();
        }

        private static byte[] Zip(string entryName, byte[] content)
        {
            using var bytes = new MemoryStream();
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry(entryName).Open())
            {
                entry.Write(content);
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// GET /audio/&lt;audiobook id&gt;/&lt;file index&gt;: the chapter's file, from the asked byte on ("Range: bytes=N-");
        /// /audio/&lt;audiobook id&gt;/toc and /mapping: its chapter list and its synchrobook's mapping.
        /// </summary>
        private bool HandleAudioFile(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            string[] parts = path.Substring(AudioPath.Length).Split('/');
            if (request.HttpMethod != "GET" || parts.Length != 2 || !long.TryParse(parts[0], out long audiobookId))
            {
                return false;
            }

            var audiobook = Library.Find(audiobookId);
            if (audiobook != null && audiobook.IsAudio && (parts[1] == TocFile || parts[1] == MappingFile && audiobook.LinkedId != null))
            {
                response.ContentType = "application/zip";
                response.OutputStream.Write(parts[1] == TocFile ? Toc(audiobook) : Mapping(Library.Find(audiobook.LinkedId.Value), audiobook));
                return true;
            }

            if (!int.TryParse(parts[1], out int fileIndex) || !File.Exists(AudioFileOf(audiobookId, fileIndex)))
            {
                return false;
            }

            byte[] file = File.ReadAllBytes(AudioFileOf(audiobookId, fileIndex));
            long from = 0;
            string range = request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=", StringComparison.Ordinal))
            {
                from = long.Parse(range.Substring(6).Split('-')[0]);
                response.StatusCode = 206;
            }

            response.ContentType = "audio/mpeg";
            response.ContentLength64 = file.Length - from;
            response.OutputStream.Write(file, (int)from, (int)(file.Length - from));
            return true;
        }
    }
}
