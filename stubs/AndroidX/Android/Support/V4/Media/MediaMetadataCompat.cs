// Stand-in for Xamarin.AndroidX.Media's Android.Support.V4.Media.MediaMetadataCompat: the keys and
// values a builder put.
using System.Collections.Generic;
using Android.Graphics;

namespace Android.Support.V4.Media
{
	public partial class MediaMetadataCompat : Java.Lang.Object
	{
		public const string MetadataKeyTitle = "android.media.metadata.TITLE";
		public const string MetadataKeyArtist = "android.media.metadata.ARTIST";
		public const string MetadataKeyAlbum = "android.media.metadata.ALBUM";
		public const string MetadataKeyDuration = "android.media.metadata.DURATION";
		public const string MetadataKeyArt = "android.media.metadata.ART";
		public const string MetadataKeyAlbumArtUri = "android.media.metadata.ALBUM_ART_URI";
		public const string MetadataKeyMediaId = "android.media.metadata.MEDIA_ID";

		readonly Dictionary<string, object> _values;

		MediaMetadataCompat(Dictionary<string, object> values)
		{
			_values = values;
		}

		public string GetString(string key) => _values.TryGetValue(key, out var value) ? value as string : null;

		public long GetLong(string key) => _values.TryGetValue(key, out var value) && value is long number ? number : 0L;


		public MediaDescriptionCompat Description
		{
			get
			{
				var iconUri = GetString(MetadataKeyAlbumArtUri);
				return new MediaDescriptionCompat(
					GetString(MetadataKeyMediaId),
					GetString(MetadataKeyTitle),
					GetString(MetadataKeyArtist),
					iconUri == null ? null : Android.Net.Uri.Parse(iconUri));
			}
		}

		public partial class Builder : Java.Lang.Object
		{
			readonly Dictionary<string, object> _values = new Dictionary<string, object>();

			public Builder PutString(string key, string value)
			{
				_values[key] = value;
				return this;
			}

			public Builder PutLong(string key, long value)
			{
				_values[key] = value;
				return this;
			}

			public Builder PutBitmap(string key, Bitmap value)
			{
				_values[key] = value;
				return this;
			}

			public MediaMetadataCompat Build() => new MediaMetadataCompat(new Dictionary<string, object>(_values));
		}
	}
}
