/*
 * Builds the list of reading fonts: ten built-in fonts plus font families found in top-level
 * "fonts" folders on external storage, each with a pre-rendered preview of its name. RefreshList
 * resets the shared map to the built-ins and reads .ttf/.otf headers in parallel through
 * TTFMetaReader. It groups the files by family name and builds one Font per family in alphabetical
 * order, up to a cap. It then renders the previews that are missing and reports progress in three
 * thirds. Header results and unusable files are kept in static caches between refreshes, and
 * previews are keyed by file path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.IO;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Text;
using Android.Support.V4.Content;

using Java.IO;

using ReactiveUI;

using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Helpers;
using Ralmetra.Mobile.Localization;
using Paint = global::Android.Graphics.Paint;

namespace Ralmetra.Model
{
    /// <summary>
    /// Each instance is one selectable font; its static members hold the catalog that FontByName,
    /// All and Default read from.
    /// </summary>
    public class Font
    {
        public const string FONT_BRYGADA_1918 = "Brygada 1918";
        public const string FONT_DROID_SERIF = "Droid Serif";
        public const string FONT_DEJAVU_SERIF = "DejaVu Serif";
        public const string FONT_INCONSOLATA = "Inconsolata";
        public const string FONT_LIBERATION_SERIF = "Liberation Serif";
        public const string FONT_NEUTON = "Neuton";
        public const string FONT_PARATYPE_SANS = "Paratype Sans";
        public const string FONT_ROBOTO = "Roboto";
        public const string FONT_SANCHEZ = "Sanchez";
        /// <summary>
        /// This is the map key of the built-in default entry, while that entry's displayed Name is
        /// the localized DefaultFontName.
        /// </summary>
        public const string FONT_DEFAULT = "default";

        static String Tag => typeof(Font).ToString();

        /// <summary>
        /// Shared catalog guarded by locking on itself; built-ins are keyed by their constant names
        /// and custom fonts by the full path of their regular file.
        /// </summary>
        private static readonly Dictionary<string, Font> _allFonts = new Dictionary<string, Font>();
        /// <summary>
        /// Order here sets the order of Default and the insertion order into _allFonts; every name
        /// must have an entry in _defaultFonts or the lookups that use it throw.
        /// </summary>
        private static readonly List<string> _defaultFontNames = new List<string>()
        {
            FONT_DEFAULT,
            FONT_DROID_SERIF,
            FONT_DEJAVU_SERIF,
            FONT_INCONSOLATA,
            FONT_LIBERATION_SERIF,
            FONT_NEUTON,
            FONT_PARATYPE_SANS,
            FONT_ROBOTO,
            FONT_SANCHEZ,
            FONT_BRYGADA_1918
        };
        /// <summary>
        /// Entries without variant paths (Inconsolata, and Neuton's missing bold-italic) leave
        /// those paths null and their flags false; Default and RefreshList hand out these same
        /// instances.
        /// </summary>
        private static readonly Dictionary<string, Font> _defaultFonts = new Dictionary<string, Font>()
        {
            {
                FONT_DEFAULT,
                new Font {
                    Name = DefaultFontName,
                    File = String.Empty,
                    IsDefault = true,
                }
            },
            {
                FONT_BRYGADA_1918,
                new Font {
                    Name = FONT_BRYGADA_1918,
                    File = "Brygada1918-Regular.otf",
                    FontFamily = "VeldetoBrygada1918",
                    IsBold = true,
                    IsBoldItalic = true,
                    IsItalic = true,
                    BoldItalicPath = "Brygada1918-BoldItalic.otf",
                    BoldPath = "Brygada1918-Bold.otf",
                    ItalicPath = "Brygada1918-Italic.otf",
                }
            },
            {
                FONT_DROID_SERIF,
                new Font {
                    Name = FONT_DROID_SERIF,
                    File = "DroidSerif.ttf",
                    FontFamily = "VeldetoDroidSerif",
                    IsBold = true,
                    IsBoldItalic = true,
                    IsItalic = true,
                    BoldItalicPath = "DroidSerif-BoldItalic.ttf",
                    BoldPath = "DroidSerif-Bold.ttf",
                    ItalicPath = "DroidSerif-Italic.ttf",
                }
            },
            {
                FONT_DEJAVU_SERIF,
                new Font {
                    Name = FONT_DEJAVU_SERIF,
                    File = "DejaVuSerif.ttf",
                    FontFamily = "VeldetoDejaVuSerif",
                    IsBold = true,
                    IsBoldItalic = true,
                    IsItalic = true,
                    BoldItalicPath = "DejaVuSerif-BoldItalic.ttf",
                    BoldPath = "DejaVuSerif-Bold.ttf",
                    ItalicPath = "DejaVuSerif-Italic.ttf",
                }
            },
            {
                FONT_INCONSOLATA,
                new Font {
                    Name = FONT_INCONSOLATA,
                    File = "Inconsolata.otf",
                    FontFamily = "VeldetoInconsolata",
                }
            },
            {
                FONT_LIBERATION_SERIF,
                new Font {
                    Name = FONT_LIBERATION_SERIF,
                    File = "LiberationSerif.ttf",
                    FontFamily = "VeldetoLiberationSerif",
                    IsBold = true,
                    IsBoldItalic = true,
                    IsItalic = true,
                    BoldItalicPath = "LiberationSerif-BoldItalic.ttf",
                    BoldPath = "LiberationSerif-Bold.ttf",
                    ItalicPath = "LiberationSerif-Italic.ttf",
                }
            },
            {
                FONT_NEUTON,
                new Font {
                    Name = FONT_NEUTON,
                    File = "Neuton.ttf",
                    FontFamily = "VeldetoNeuton",
                    IsBold = true,
                    IsItalic = true,
                    BoldPath = "Neuton-Bold.ttf",
                    ItalicPath = "Neuton-Italic.ttf",
                }
            },
            {
                FONT_PARATYPE_SANS,
                new Font {
                    Name = FONT_PARATYPE_SANS,
                    File = "PT.ttf",
                    FontFamily = "VeldetoParatypeSans",
                    IsBold = true,
                    IsBoldItalic = true,
                    IsItalic = true,
                    BoldItalicPath = "PT-BoldItalic.ttf",
                    BoldPath = "PT-Bold.ttf",
                    ItalicPath = "PT-Italic.ttf",
                }
            },
            {
                FONT_ROBOTO,
                new Font {
                    Name = FONT_ROBOTO,
                    File = "Roboto.ttf",
                    FontFamily = "VeldetoRoboto",
                    IsBold = true,
                    IsBoldItalic = true,
                    IsItalic = true,
                    BoldItalicPath = "Roboto-BoldItalic.ttf",
                    BoldPath = "Roboto-Bold.ttf",
                    ItalicPath = "Roboto-Italic.ttf",
                }
            },
            {
                FONT_SANCHEZ,
                new Font {
                    Name = FONT_SANCHEZ,
                    File = "Sanchez.otf",
                    FontFamily = "VeldetoSanchez",
                    IsBold = true,
                    IsBoldItalic = true,
                    IsItalic = true,
                    BoldItalicPath = "Sanchez-BoldItalic.otf",
                    BoldPath = "Sanchez-Bold.otf",
                    ItalicPath = "Sanchez-Italic.otf",
                }
            },
        };

        /// <summary>
        /// Compared against the lowercased extension, so "FONT.TTF" is accepted.
        /// </summary>
        private static readonly List<string> _validFontExtensions = new List<string>()
        {
            ".ttf",
            ".otf"
        };

        /// <summary>
        /// Counts the built-ins too: with the ten defaults already present, at most 20 custom
        /// families are added.
        /// </summary>
        const int MaxFontCount = 30;

        /// <summary>
        /// Header results cached across refreshes by full path; only files with a family and
        /// subfamily whose family is not a built-in name are stored.
        /// </summary>
        static readonly ConcurrentDictionary<string, TTFMeta> _ttfMetas = new ConcurrentDictionary<string, TTFMeta>();
        /// <summary>
        /// Files whose header lacks a family or subfamily; later scans leave them out before
        /// reading. Thread-safe because parallel workers add to it.
        /// </summary>
        static readonly ConcurrentBag<string> _fileBlacklist = new ConcurrentBag<string>();


        /// <summary>
        /// Facts read from one font file's head and name tables; the nullable flags stay null when
        /// the head table was not found.
        /// </summary>
        private class TTFMeta
        {
            public string FontFamily { get; set; }
            public string FontSubfamily { get; set; }
            public string FontName { get; set; }
            public bool? BoldFlag { get; set; }
            public bool? ItalicFlag { get; set; }
            public bool HasHeadTable { get; set; }
            public bool HasNameTable { get; set; }

            public string FullPath { get; set; }

            public bool HasFontFamily => !string.IsNullOrEmpty(FontFamily);
            public bool HasFontSubfamily => !string.IsNullOrEmpty(FontSubfamily);

            public bool IsRegularSubfamily => FontSubfamily == "Regular";
            public bool IsBoldSubfamily => FontSubfamily == "Bold";
            public bool IsItalicSubfamily => FontSubfamily == "Italic";
            public bool IsBoldItalicSubfamily => FontSubfamily == "Bold Italic";

            /// <summary>
            /// The IsRegular/IsBold/IsItalic/IsBoldItalic checks below all need both flags, so a
            /// file without a head table matches none of them.
            /// </summary>
            public bool HasFlags => BoldFlag != null && ItalicFlag != null;
            public bool IsRegular => HasFlags && BoldFlag == false && ItalicFlag == false;
            public bool IsBold => HasFlags && BoldFlag == true && ItalicFlag == false;
            public bool IsItalic => HasFlags && BoldFlag == false && ItalicFlag == true;
            public bool IsBoldItalic => HasFlags && BoldFlag == true && ItalicFlag == true;

            /// <summary>
            /// Lets ReadFile stop scanning table records once both tables have been read.
            /// </summary>
            public bool HasAllSupportedTables => HasHeadTable && HasNameTable;
        }

        /// <summary>
        /// Parses only what the catalog needs from a TrueType/OpenType file: the style bits and the
        /// family, subfamily and full names.
        /// </summary>
        private class TTFMetaReader
        {
            const string Tag = "TTFMetaReader";

            /// <summary>
            /// Four-character table tags packed as big-endian 32-bit values, matching what
            /// ReadDword returns for a table record's tag.
            /// </summary>
            const long HeadTableId = 0x68656164;
            const long NameTableId = 0x6E616D65;

            /// <summary>
            /// Reads four bytes as a big-endian int; the grouping of ORs does not change the
            /// result, and a set high bit gives a negative value.
            /// </summary>
            static int ReadDword(BinaryReader br)
            {
                return (br.ReadByte() << 24)
                     | (br.ReadByte() << 16
                     | (br.ReadByte() << 8)
                     | br.ReadByte());
            }

            /// <summary>
            /// Big-endian 16-bit read returned as signed short.
            /// </summary>
            static short ReadWord(BinaryReader br)
            {
                return (short)((br.ReadByte() << 8) | br.ReadByte());
            }

            /// <summary>
            /// Big-endian 16-bit value from a byte array, masked so the result is unsigned (0 to
            /// 65535).
            /// </summary>
            static int GetWord(byte[] array, int offset)
            {
                return ((array[offset] & 0xff) << 8) | (array[offset + 1] & 0xff);
            }

            /// <summary>
            /// Returns null when the signature is not recognised; otherwise returns a meta that may
            /// have neither table filled in. The file stays open only during parsing.
            /// </summary>
            public static TTFMeta ReadFile(string fileName)
            {
                var meta = new TTFMeta { FullPath = fileName };

                using (var fs = System.IO.File.OpenRead(fileName))
                {
                    using (var br = new BinaryReader(fs))
                    {
                        var id = ReadDword(br);
                        // Accepts only these three signature values at the start of the file.
                        if (id != 0x74727565 && id != 0x00010000 && id != 0x4F54544F)
                        {
                            return null;
                        }

                        var tableCount = ReadWord(br);
                        // Skips the remaining six header bytes so the stream sits at the first
                        // 16-byte table record.
                        fs.Seek(6, System.IO.SeekOrigin.Current);

                        for (int i = 0; i < tableCount; ++i)
                        {
                            var tag = ReadDword(br);
                            // Skips the four bytes between the tag and the table offset.
                            fs.Seek(4, System.IO.SeekOrigin.Current);
                            var offset = ReadDword(br);
                            var length = ReadDword(br);

                            // Position just after this record, saved so the table record loop can
                            // resume here after jumping to the table data.
                            var readCount = fs.Position;
                            if (tag == HeadTableId)
                            {
                                var buffer = new byte[length];
                                fs.Seek(offset, System.IO.SeekOrigin.Begin);
                                br.Read(buffer, 0, length);
                                // Word at byte 44 of the head table: bit 0 sets BoldFlag and bit 1
                                // sets ItalicFlag, so a value of 3 marks the file as both bold and
                                // italic.
                                var val = GetWord(buffer, 44);
                                meta.BoldFlag = (val & 0x1) != 0;
                                meta.ItalicFlag = (val & 0x2) != 0;
                                meta.HasHeadTable = true;
                            }
                            else if (tag == NameTableId)
                            {
                                var buffer = new byte[length];
                                fs.Seek(offset, System.IO.SeekOrigin.Begin);
                                br.Read(buffer, 0, length);

                                using (var ms = new System.IO.MemoryStream(buffer))
                                {
                                    ms.Position = 2;

                                    using (var bbr = new BinaryReader(ms))
                                    {
                                        // The name table header gives the record count at byte 2
                                        // and the start of string storage at byte 4; records
                                        // follow from byte 6.
                                        var nameRecordCount = GetWord(buffer, 2);
                                        var stringBaseOffset = GetWord(buffer, 4);
                                        for (int j = 0; j < nameRecordCount; ++j)
                                        {
                                            // Each record is 12 bytes, so record j=2 starts at 6 +
                                            // 24 = 30.
                                            var nameRecordOffset = j * 12 + 6;
                                            var platformId = GetWord(buffer, nameRecordOffset);

                                            // only Macintosh (1) and Microsoft (3, UTF-16) name records are read
                                            if (platformId != 1 && platformId != 3)
                                                continue;

                                            var nameLength = GetWord(buffer, nameRecordOffset + 8);
                                            // String offsets in a record are relative to string
                                            // storage, hence the added base.
                                            var nameStringOffset = GetWord(buffer, nameRecordOffset + 10) + stringBaseOffset;

                                            // A string ending exactly at the end of the buffer is
                                            // skipped too: with length 100, offset 90 and size 10,
                                            // 100 >= 100.
                                            if (nameStringOffset < 0 || nameStringOffset + nameLength >= buffer.Length)
                                                continue;

                                            ms.Position = nameStringOffset;
                                            string name = null;
                                            if (platformId == 1)
                                            {
                                                // Read with BinaryReader's default UTF-8 decoding
                                                // and counted in characters, not bytes.
                                                name = new string(bbr.ReadChars(nameLength));
                                            }
                                            else if (platformId == 3)
                                            {
                                                var manyBytes = bbr.ReadBytes(nameLength);
                                                // Microsoft records hold UTF-16 big-endian text, so
                                                // the byte count is decoded as such.
                                                name = System.Text.Encoding.BigEndianUnicode.GetString(manyBytes);
                                            }

                                            var nameId = GetWord(buffer, nameRecordOffset + 6);
                                            // Later matching records overwrite earlier ones, so
                                            // the last family, subfamily or full name found is the
                                            // one kept.
                                            switch (nameId)
                                            {
                                                case 1:
                                                    meta.FontFamily = name;
                                                    break;
                                                case 2:
                                                    meta.FontSubfamily = name;
                                                    break;
                                                case 4:
                                                    meta.FontName = name;
                                                    break;
                                            }
                                        }
                                    }
                                }

                                meta.HasNameTable = true;
                            }

                            // Goes back to the saved position so the next iteration reads the next
                            // table record.
                            fs.Position = readCount;

                            if (meta.HasAllSupportedTables)
                            {
                                break;
                            }
                        }
                    }
                }

                return meta;
            }
        }

        /// <summary>
        /// Two renderings of a font's name, one normal and one for the selected state, kept for
        /// reuse.
        /// </summary>
        private class CachedPreview
        {
            public string FileName { get; set; }
            public Bitmap NormalBitmap { get; set; }
            public Bitmap SelectedBitmap { get; set; }
        }

        /// <summary>
        /// Keyed by Font.File and never cleared, so previews survive refreshes and are shared by
        /// fonts with the same file.
        /// </summary>
        static readonly Dictionary<string, CachedPreview> _previews = new Dictionary<string, CachedPreview>();

        public string Name { get; set; }
        public string File { get; set; }
        public string FontFamily { get; set; }
        public bool IsDefault { get; private set; }
        public bool IsCustom { get; private set; }
        public bool IsBold { get; private set; }
        public bool IsItalic { get; private set; }
        public bool IsBoldItalic { get; private set; }
        public string BoldPath { get; private set; }
        public string ItalicPath { get; private set; }
        public string BoldItalicPath { get; private set; }

        /// <summary>
        /// Throws KeyNotFoundException until RefreshList has made a preview for this font's File.
        /// </summary>
        public Bitmap NormalPreviewBitmap => _previews[this.File].NormalBitmap;
        public Bitmap SelectedPreviewBitmap => _previews[this.File].SelectedBitmap;

        public static string DefaultFontName { get { return StringResources.is_default; } }

        /// <summary>
        /// Built-in fonts in _defaultFontNames order, as the shared instances rather than copies.
        /// </summary>
        public static List<Font> Default
        {
            get
            {
                return _defaultFontNames.Select(name => _defaultFonts[name]).ToList();
            }
        }
        /// <summary>
        /// Snapshot taken under the lock, so later refreshes do not change a list already returned.
        /// </summary>
        public static List<Font> All { get { lock (_allFonts) { return _allFonts.Values.ToList(); } } }

        /// <summary>
        /// Returns the entry stored under the given key, or the default entry when the key is
        /// absent.
        /// </summary>
        public static Font FontByName(string name)
        {
            lock (_allFonts)
            {
                if (_allFonts.ContainsKey(name))
                {
                    return _allFonts[name];
                }

                // Before the first RefreshList the map is empty, so this lookup throws
                // KeyNotFoundException.
                return _allFonts[FONT_DEFAULT];
            }
        }

        /// <summary>
        /// Blocking, and it calls progressAction with values from 0 to 100, some from worker
        /// threads and not always in order. Scan and build failures are swallowed, leaving the
        /// built-ins plus whatever was added before the failure.
        /// </summary>
        public static void RefreshList(Action<int> progressAction = null)
        {
            lock (_allFonts)
            {
                // Other callers may briefly see only the built-ins while the scan below runs,
                // because the lock is released here.
                _allFonts.Clear();
                _defaultFontNames.ForEach(name => _allFonts.Add(name, _defaultFonts[name]));
            }

            int processedElements = 0;
            int baseProgress = 0;
            var files = new List<FileInfo>();
            var fontMetasMap = new ConcurrentDictionary<string, List<TTFMeta>>();
            try
            {

                // Looks only at direct subfolders of external storage named "fonts" in any case,
                // and only at files directly inside them.
                new DirectoryInfo(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath)
                    .EnumerateDirectories()
                    .Where(di => di.Name.ToLower() == "fonts")
                    .Select(di =>
                        di.EnumerateFiles()
                          .Where(fi =>
                                 !_fileBlacklist.Contains(fi.FullName) &&
                                 _validFontExtensions.Contains(fi.Extension.ToLower())
                          ).ToList()
                    ).ForEach(files.AddRange);

                var filesCount = files.Count;
                // Parsing phase, reported as 0–33: with 10 files, the fifth finished file reports
                // (int)(33f*5/10) = 16.
                Parallel.ForEach(files, ff =>
                {
                    try
                    {
                        TTFMeta meta;
                        // A cached meta skips reading the file again; all such metas already
                        // passed the family, subfamily and built-in name checks.
                        _ttfMetas.TryGetValue(ff.FullName, out meta);
                        if (meta == null)
                        {
                            meta = TTFMetaReader.ReadFile(ff.FullName);
                            if (meta.HasFontFamily && meta.HasFontSubfamily)
                            {
                                // A family named like a built-in is dropped without caching or
                                // blacklisting, so it is read again on every refresh.
                                if (_defaultFontNames.Contains(meta.FontFamily))
                                    return;

                                _ttfMetas.TryAdd(ff.FullName, meta);
                            }
                            else
                            {
                                _fileBlacklist.Add(ff.FullName);
                                return;
                            }
                        }

                        // TryAdd lets the first worker create the family's list; the lock is
                        // needed because List is not thread-safe.
                        fontMetasMap.TryAdd(meta.FontFamily, new List<TTFMeta>());
                        var familyMetas = fontMetasMap[meta.FontFamily];
                        lock (familyMetas)
                        {
                            familyMetas.Add(meta);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Interlocked.Increment(ref processedElements);
                        progressAction?.Invoke((int)(33f * processedElements / filesCount));
                    }
                });

                // Families are taken alphabetically, so the cap keeps the first names in that
                // order.
                var sortedFontFamilies = fontMetasMap.Keys.OrderBy(k => k).ToList();

                // Building phase, reported as 33–66.
                baseProgress = 33;
                processedElements = 0;
                progressAction?.Invoke(baseProgress);
                foreach (var family in sortedFontFamilies)
                {
                    Interlocked.Increment(ref processedElements);
                    progressAction?.Invoke(baseProgress + (int)(33f * processedElements / sortedFontFamilies.Count));

                    if (_allFonts.Count >= MaxFontCount)
                    {
                        // ensure no more than MaxFontCount fonts are added
                        break;
                    }

                    // The list order comes from parallel completion, so when several files share
                    // the same style flags the chosen one can vary between runs.
                    var regularFont = fontMetasMap[family].FirstOrDefault(meta => meta.IsRegular);
                    var boldFont = fontMetasMap[family].FirstOrDefault(meta => meta.IsBold);
                    var italicFont = fontMetasMap[family].FirstOrDefault(meta => meta.IsItalic);
                    var boldItalicFont = fontMetasMap[family].FirstOrDefault(meta => meta.IsBoldItalic);

                    // Without a regular file, the first of bold, italic and bold-italic stands in;
                    // a family with none of them, as when no head table was read, is skipped.
                    if (regularFont == null)
                    {
                        regularFont = (new[] { boldFont, italicFont, boldItalicFont }).FirstOrDefault(item => item != null);
                        if (regularFont == null)
                            continue;
                    }

                    var regularPath = regularFont.FullPath;
                    // Missing variants fall back to the regular file; a family with only Regular
                    // and Bold gets the regular path for italic and bold-italic.
                    var boldPath = boldFont?.FullPath ?? regularPath;
                    var italicPath = italicFont?.FullPath ?? regularPath;
                    var boldItalicPath = boldItalicFont?.FullPath ?? regularPath;

                    // Only the paths describe the variants here; IsBold, IsItalic and IsBoldItalic
                    // stay false for custom fonts.
                    var font = new Font
                    {
                        Name = regularFont.FontFamily,
                        File = regularPath,
                        FontFamily = regularFont.FontFamily,
                        IsCustom = true,
                        BoldPath = boldPath,
                        ItalicPath = italicPath,
                        BoldItalicPath = boldItalicPath,
                    };

                    lock (_allFonts)
                    {
                        // Keyed by file path, so these entries never collide with the built-in
                        // name keys.
                        _allFonts.Add(regularPath, font);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Preview phase, reported as 66–99, then 100 at the end.
            baseProgress = 66;
            progressAction?.Invoke(baseProgress);
            processedElements = 0;

            // Held for the whole parallel loop so no other caller changes the map while it is
            // enumerated; workers only read from it.
            lock (_allFonts)
            {
                Parallel.ForEach(_allFonts.Keys, key =>
                {
                    var font = _allFonts[key];
                    // The check and the insert take the lock separately, so two fonts with the
                    // same file may both render and the last write wins.
                    var createPreview = true;
                    lock (_previews)
                    {
                        if (_previews.ContainsKey(font.File))
                        {
                            createPreview = false;
                        }
                    }

                    if (createPreview)
                    {
                        var preview = GenerateCachedPreview(font);
                        lock (_previews)
                        {
                            _previews[font.File] = preview;
                        }
                    }

                    Interlocked.Increment(ref processedElements);
                    progressAction?.Invoke(baseProgress + (int)(33f * processedElements / _allFonts.Count));
                });
            }

            progressAction?.Invoke(100);
        }

        /// <summary>
        /// Renders font.Name in its own typeface at the loginTextFooter size, once in one colour
        /// and once underlined in another, on equal-sized bitmaps.
        /// </summary>
        private static CachedPreview GenerateCachedPreview(Font font)
        {
            var context = global::Android.App.Application.Context;
            var tf = TypefaceManager.Load(font.File);

            var paint = new TextPaint();
            paint.TextSize = context.Resources.GetDimensionPixelSize(Resource.Dimension.loginTextFooter);
            paint.AntiAlias = true;
            paint.TextAlign = Paint.Align.Left;
            paint.Color = new global::Android.Graphics.Color(ContextCompat.GetColor(context, Resource.Color.MoreLightBlue));
            paint.SetTypeface(tf);
            // Ascent is negative in Android's Paint, so negating it puts the baseline low enough
            // for the tallest glyphs.
            float baseline = -paint.Ascent();
            // Measured width rounded to the nearest pixel: 120.3 becomes (int)120.8 = 120.
            int width = (int)(paint.MeasureText(font.Name) + 0.5f);
            // Height spans ascent plus descent; an empty name would give width 0, and CreateBitmap
            // rejects that size.
            int height = (int)(baseline + paint.Descent() + 0.5f);
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            using (var canvas = new Canvas(bitmap))
            {
                canvas.DrawText(font.Name, 0, baseline, paint);
            }

            // The same paint is reused, so only the colour and the underline flag differ from the
            // first rendering.
            paint.Color = new global::Android.Graphics.Color(ContextCompat.GetColor(context, Resource.Color.LightBlue));
            paint.Flags = paint.Flags | PaintFlags.UnderlineText;
            var selectedBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            using (var canvas = new Canvas(selectedBitmap))
            {
                canvas.DrawText(font.Name, 0, baseline, paint);
            }

            var cachedPreview = new CachedPreview();
            cachedPreview.NormalBitmap = bitmap;
            cachedPreview.SelectedBitmap = selectedBitmap;
            cachedPreview.FileName = font.File;

            // The bitmaps already hold the drawn text, so the typeface is no longer needed once
            // both are rendered.
            tf?.Dispose();

            return cachedPreview;
        }
    }
}
