/*
 * Immutable cover value holding a kind (placeholder or local file) and a path. Instances come only
 * from the shared PlaceHolder instance or the Local factory, and they compare by value on both
 * kind and path.
 */
using System;

namespace Ralmetra.Kindle.Publication
{
    public class KindlePublicationCover
    {
        /// <summary>
        /// PlaceholderSource is a constant, so declaration order does not matter here.
        /// </summary>
        public static readonly KindlePublicationCover PlaceHolder = new KindlePublicationCover(CoverType.PlaceHolder,
            PlaceholderSource);

        public const string PlaceholderSource = "placeholder";

        public static KindlePublicationCover Local(string filePath) => new KindlePublicationCover(CoverType.Local, filePath);

        /// <summary>
        /// Rejects a null path, so Local(null) throws ArgumentNullException.
        /// </summary>
        private KindlePublicationCover(CoverType coverType, string path)
        {
            CoverType = coverType;
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public CoverType CoverType { get; }

        public string Path { get; }

        public bool IsLocal() => CoverType == CoverType.Local;

        public bool IsPlaceholder() => CoverType == CoverType.PlaceHolder;

        public bool Equals(KindlePublicationCover? other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // Path comparison is ordinal and case-sensitive.
            return CoverType == other.CoverType && string.Equals(Path, other.Path);
        }

        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is KindlePublicationCover cover && Equals(cover);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // With PlaceHolder = 0 the kind contributes 0 and the hash is just the path hash;
                // with Local = 1 it contributes 397 before the XOR.
                return ((int)CoverType * HashFactor) ^ (Path != null ? Path.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Two null references are equal; a null and a non-null cover are not.
        /// </summary>
        public static bool operator ==(KindlePublicationCover x, KindlePublicationCover y) =>
            ReferenceEquals(x, null) ? ReferenceEquals(y, null) : x.Equals(y);

        public static bool operator !=(KindlePublicationCover x, KindlePublicationCover y) => !(x == y);

        private const int HashFactor = 397;
    }

    public enum CoverType
    {
        PlaceHolder,
        Local
    }
}
