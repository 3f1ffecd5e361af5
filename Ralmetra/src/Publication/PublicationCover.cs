/*
 * Immutable value describing a cover's source as one of three kinds: a local file path, a remote
 * URI string, or the shared placeholder source. Equality and hashing use both kind and path.
 * Instances are normally built through Local, Remote or the PlaceHolder field, since the private
 * constructor rejects a null path.
 */
using System;

namespace Ralmetra.Publication
{
    public struct PublicationCover : IEquatable<PublicationCover>
    {
        private const int HashFactor = 397;

        public static PublicationCover Local(string filePath)
        {
            return new PublicationCover(Publication.CoverType.Local, filePath);
        }

        /// <summary>
        /// Stores uri.ToString(), so two remote covers are equal when their string forms match; a
        /// null uri throws here.
        /// </summary>
        public static PublicationCover Remote(Uri uri)
        {
            return new PublicationCover(Publication.CoverType.Remote, uri.ToString());
        }

        public static PublicationCover PlaceHolder = new PublicationCover(Publication.CoverType.PlaceHolder,
            Mobile.Common.Consts.PlaceholderSource);

        private PublicationCover(CoverType coverType, string path)
        {
            CoverType = coverType;
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public CoverType CoverType { get; }

        public string Path { get; }

        public bool IsLocal()
        {
            return CoverType == Publication.CoverType.Local;
        }

        public bool IsRemote()
        {
            return CoverType == Publication.CoverType.Remote;
        }

        public bool IsPlaceholder()
        {
            return CoverType == Publication.CoverType.PlaceHolder;
        }

        public bool Equals(PublicationCover other)
        {
            // The Path comparison is ordinal and case-sensitive, and two null paths compare equal.
            return CoverType == other.CoverType && string.Equals(Path, other.Path);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A boxed PublicationCover is unboxed and compared by value; any other type yields
            // false.
            return obj is PublicationCover && Equals((PublicationCover) obj);
        }

        public override int GetHashCode()
        {
            // Path can still be null in default(PublicationCover), which never runs the
            // constructor, hence the null check. The kind is multiplied by 397 before the XOR so
            // that it is spread across more bits.
            return ((int) CoverType * HashFactor) ^ (Path != null ? Path.GetHashCode() : 0);
        }

        public static bool operator ==(PublicationCover x, PublicationCover y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(PublicationCover x, PublicationCover y)
        {
            return !(x == y);
        }
    }
}
