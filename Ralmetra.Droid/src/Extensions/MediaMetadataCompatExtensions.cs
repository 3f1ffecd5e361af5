/*
 * Fluent helpers for MediaMetadataCompat.Builder. They write the id, title, artist and album art
 * URI under the standard metadata keys, and a flags value under a custom key; one more helper
 * reads the flags back. Each setter validates its input and returns the same builder, so calls
 * chain. The flags key is built from the application package name on first use and is shared by
 * the writer and the reader, so a value round-trips only within the same package.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using global::Android.App;
    using global::Android.Media.Browse;
    using global::Android.Net;
    using global::Android.Support.V4.Media;

    #endregion

    public static class MediaMetadataCompatExtensions
    {
        #region Fields

        /// <summary>
        /// Lazy, so the package name is read when the key is first used rather than at type
        /// initialisation. For a package "a.b" the key is "a.b.media.METADATA_RALMETRA_FLAGS".
        /// </summary>
        private static readonly Lazy<string> MediaFlagsLazy = new Lazy<string>(() => $"{Application.Context.PackageName}.media.METADATA_RALMETRA_FLAGS");

        #endregion

        #region Methods

        public static MediaMetadataCompat.Builder Id(this MediaMetadataCompat.Builder builder, Guid id)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // The Guid is stored in its default "D" text form: 32 hex digits grouped by hyphens.
            return builder.PutString(MediaMetadataCompat.MetadataKeyMediaId, id.ToString());
        }

        public static MediaMetadataCompat.Builder Id(this MediaMetadataCompat.Builder builder, string id)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (string.IsNullOrEmpty(id))
            {
                // Unlike the Guid overload, this one rejects an empty string as well as null.
                throw new ArgumentException(nameof(id));
            }

            return builder.PutString(MediaMetadataCompat.MetadataKeyMediaId, id);
        }

        public static MediaMetadataCompat.Builder Title(this MediaMetadataCompat.Builder builder, string title)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (title == null)
            {
                throw new ArgumentNullException(nameof(title));
            }

            return builder.PutString(MediaMetadataCompat.MetadataKeyTitle, title);
        }

        public static MediaMetadataCompat.Builder AlbumArtUri(this MediaMetadataCompat.Builder builder, global::Android.Net.Uri uri)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // The URI is stored as a string under the album art URI key, not as a bitmap.
            return builder.PutString(MediaMetadataCompat.MetadataKeyAlbumArtUri, uri.ToString());
        }

        public static MediaMetadataCompat.Builder Flags(this MediaMetadataCompat.Builder builder, MediaItemFlags flags)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // The enum is widened to long because the custom key is written with PutLong. The
            // reader below narrows it back.
            return builder.PutLong(MediaFlags, (long) flags);
        }

        public static int Flags(this MediaMetadataCompat meta)
        {
            if (meta == null)
            {
                throw new ArgumentNullException(nameof(meta));
            }

            // MediaMetadataCompat.getLong returns 0 when the key is absent, so metadata without
            // flags reads as 0. The result is an int, not a MediaItemFlags.
            return (int) meta.GetLong(MediaFlags);
        }

        public static MediaMetadataCompat.Builder Artist(this MediaMetadataCompat.Builder builder, string artist)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (artist == null)
            {
                throw new ArgumentNullException(nameof(artist));
            }

            return builder.PutString(MediaMetadataCompat.MetadataKeyArtist, artist);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Public so other code can read the same custom key that Flags writes.
        /// </summary>
        public static string MediaFlags => MediaFlagsLazy.Value;

        #endregion
    }
}
