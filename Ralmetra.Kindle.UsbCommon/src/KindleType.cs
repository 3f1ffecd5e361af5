/*
 * Defines a fixed catalog of Kindle models as static instances, each with a name, a year, a KF8
 * support flag and serial-number prefixes. Recognize gathers the instances once by reflection and
 * caches them. It keeps those with a prefix that starts the serial, then picks one by preference
 * order and then by newest year. Generic has an empty prefix and a lower preference order, so it
 * matches any serial but wins only when nothing else matches. ValidateKindleId separately checks
 * the shape of an id string.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Ralmetra.Kindle.UsbCommon
{
    public sealed class KindleType
    {
        /// <summary>
        /// Starting strings of a serial that identify this model, compared ignoring case; some
        /// models share prefixes, and Recognize resolves those by ranking.
        /// </summary>
        private string[] serialPrefixes;
        /// <summary>
        /// Higher values rank first in Recognize; it defaults to 0, and only Generic sets it, to
        /// -1.
        /// </summary>
        private int preferenceOrder;

        /// <summary>
        /// Cache of every public static KindleType field, filled on the first Recognize call and
        /// null until then.
        /// </summary>
        private static KindleType[] allTypes;
        private static readonly object allTypesLock = new object();

        public string Name { get; private set; }
        public int Year { get; private set; }
        public bool SupportsKf8 { get; private set; }
        /// <summary>
        /// No definition below sets this, so every type uses documents.
        /// </summary>
        public string BooksDirectory { get; private set; } = "documents";

        /// <summary>
        /// Private, so instances are created only inside this class, as the static definitions
        /// below.
        /// </summary>
        private KindleType()
        {
        }

        public override string ToString() => Name;

        /// <summary>
        /// Equal when Name and Year both match. A null or non-KindleType argument gives a null
        /// objYear, and comparing null with an int is false, so the &amp;&amp; never reaches
        /// o.Name.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as KindleType;

            int? objYear = o == null ? (int?) null : o.Year;
            if (objYear == Year && o.Name == Name)
                return true;

            return false;
        }

        /// <summary>
        /// Hashes only Name, which stays consistent with Equals because equal types share a Name.
        /// </summary>
        public override int GetHashCode() => this.Name.GetHashCode();

        #region All type definitions

        public static readonly KindleType Kindle = new KindleType {
            Name = "Kindle",
            SupportsKf8 = false,
            Year = 2007,
            serialPrefixes = new[] { "Booo", "B001", "B101" }
        };

        public static readonly KindleType Kindle2 = new KindleType {
            Name = "Kindle 2",
            SupportsKf8 = false,
            Year = 2009,
            serialPrefixes = new[] { "B002", "B003" }
        };

        public static readonly KindleType KindleDx = new KindleType {
            Name = "Kindle DX",
            SupportsKf8 = false,
            Year = 2010,
            serialPrefixes = new[] { "B004", "B005", "B009" }
        };

        public static readonly KindleType KindleKeyboard = new KindleType {
            Name = "Kindle Keyboard",
            SupportsKf8 = true,
            Year = 2010,
            serialPrefixes = new[] { "B006", "B008", "B00A" }
        };

        public static readonly KindleType Kindle4 = new KindleType {
            Name = "Kindle 4",
            SupportsKf8 = true,
            Year = 2011,
            serialPrefixes = new[] { "B00E", "B023", "9023" }
        };

        public static readonly KindleType Kindle5 = new KindleType {
            Name = "Kindle 5",
            SupportsKf8 = true,
            Year = 2012,
            serialPrefixes = new[] { "B00F", "B010", "B011", "B012" }
        };

        public static readonly KindleType Paperwhite = new KindleType {
            Name = "Kindle Paperwhite",
            SupportsKf8 = true,
            Year = 2012,
            serialPrefixes = new[] { "B00C", "B024", "B01B", "B01C", "B01D", "B01F", "B020" }
        };

        public static readonly KindleType Paperwhite2 = new KindleType {
            Name = "Kindle Paperwhite 2",
            SupportsKf8 = true,
            Year = 2013,
            serialPrefixes = new[] { "B0D4", "90D4", "B0D5", "90D5", "B0D6", "90D6", "B0D7", "90D7", "B0D8", "90D8", "B0F2", "90F2", "B017", "9017", "B060", "9060", "B062", "9062", "B05F", "905F", "B05A", "905A", "B061", "9061" }
        };

        public static readonly KindleType Kindle7 = new KindleType {
            Name = "Kindle 7",
            SupportsKf8 = true,
            Year = 2014,
            serialPrefixes = new[] { "B0C6", "90C6", "B0DD", "90DD" }
        };

        public static readonly KindleType Voyage = new KindleType {
            Name = "Kindle Voyage",
            SupportsKf8 = true,
            Year = 2014,
            serialPrefixes = new[] { "B00I", "B013", "B052", "B053", "B054", "9013", "9052", "9053", "9054", "B02A" }
        };

        public static readonly KindleType Paperwhite3 = new KindleType {
            Name = "Kindle Paperwhite 3",
            SupportsKf8 = true,
            Year = 2015,
            serialPrefixes = new[] { "G090G", "G090K", "G090L" }
        };

        public static readonly KindleType Kindle8 = new KindleType {
            Name = "Kindle 8",
            SupportsKf8 = true,
            Year = 2016,
            serialPrefixes = new[] { "B018", "G000K9", "G000KA" }
        };

        public static readonly KindleType Oasis = new KindleType {
            Name = "Kindle Oasis",
            SupportsKf8 = true,
            Year = 2016,
            serialPrefixes = new[] { "G0B0", "G000S2" }
        };

        public static readonly KindleType Basic2 = new KindleType {
            Name = "Kindle Basic 2",
            SupportsKf8 = true,
            Year = 2016,
            serialPrefixes = new[] { "B018", "G000K9", "G000KA" }
        };

        public static readonly KindleType Oasis2 = new KindleType {
            Name = "Kindle Oasis 2",
            SupportsKf8 = true,
            Year = 2017,
            serialPrefixes = new[] { "G000P8", "G000S1", "G000SA", "G000S2", "G000P1" }
        };

        public static readonly KindleType Paperwhite4 = new KindleType {
            Name = "Kindle Paperwhite 4",
            SupportsKf8 = true,
            Year = 2018,
            serialPrefixes = new[] { "G000PP", "G8S0PP", "G000T6", "G8S0T6", "G000T1", "G000T2", "G00102", "G000T3", "G0016T", "G8S16T", "G0016Q", "G0016U", "G0016V", "G8S16V", "G00103", "G0016R", "G0016S" }
        };

        public static readonly KindleType Basic3 = new KindleType {
            Name = "Kindle Basic 3",
            SupportsKf8 = true,
            Year = 2019,
            serialPrefixes = new[] { "G0910L", "G090WH", "G090VB", "G090WF" }
        };

        public static readonly KindleType Oasis3 = new KindleType {
            Name = "Kindle Oasis 3",
            SupportsKf8 = true,
            Year = 2019,
            serialPrefixes = new[] { "G0011L", "G000WQ", "G000WN", "G000WM", "G000WL" }
        };

        /// <summary>
        /// The empty prefix starts every serial, so Generic always matches; preferenceOrder -1 puts
        /// it behind any specific match.
        /// </summary>
        public static readonly KindleType Generic = new KindleType {
            Name = "Generic Kindle Device",
            SupportsKf8 = true,
            Year = 2017,
            serialPrefixes = new[] { "" },
            preferenceOrder = -1
        };

        #endregion

        /// <summary>
        /// Builds the cache lazily by reflecting over the class's public static fields. The lock
        /// guards only the reads and writes of the reference, and the reflection runs outside it.
        /// Two first callers may therefore both build the array, but both arrays hold the same
        /// static instances, and the last write wins.
        /// </summary>
        private static KindleType[] GetAllTypes()
        {
            lock (allTypesLock)
            {
                if (allTypes != null)
                    return allTypes;
            }

            // The Public and DeclaredOnly flags plus the FieldType filter keep just the model
            // definitions; the private cache and lock fields are left out.
            var typeCollection = typeof(KindleType).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(p => p.FieldType == typeof(KindleType)).ToArray();

            var types = typeCollection.Select(p => (KindleType)p.GetValue(null)).ToArray();

            lock (allTypesLock)
            {
                allTypes = types;
            }

            return types;
        }

        /// <summary>
        /// Throws on a blank serial. Example: a serial starting G000S2 matches Oasis (2016), Oasis
        /// 2 (2017) and Generic. Oasis and Oasis 2 both have preference 0 and outrank Generic, so
        /// Year breaks their tie and Oasis 2 is returned.
        /// </summary>
        public static KindleType Recognize(string serial)
        {
            if (string.IsNullOrWhiteSpace(serial))
                throw new ArgumentNullException(nameof(serial));

            // Kindle 8 and Kindle Basic 2 have identical prefixes and the same year, so for them
            // the stable sort keeps the order in which reflection returned the fields.
            var type = GetAllTypes()
                .Where(t => t.serialPrefixes.Any(prefix => serial.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)))
                .OrderByDescending(t => t.preferenceOrder)
                .ThenByDescending(t => t.Year)
                .FirstOrDefault();

            if (type == null)
                throw new InvalidOperationException($"cannot match any Kindle type with serial {serial}. Looks like a bug");

            return type;
        }

        /// <summary>
        /// True only for a non-null string of exactly UsbConstants.ExpectedKindleIdLength
        /// characters, all ASCII letters or digits; the length test runs before the regex.
        /// </summary>
        public static bool ValidateKindleId(string kindleId)
        {
            const string PATTERN = "^[a-zA-Z0-9]*$";

            Regex regex = new Regex(PATTERN);

            if (kindleId != null && kindleId.Length == UsbConstants.ExpectedKindleIdLength && regex.IsMatch(kindleId))
                return true;

            return false;
        }
    }
}
