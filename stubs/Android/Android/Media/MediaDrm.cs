// Stand-in for Mono.Android's Android.Media.MediaDrm: this device has no DRM scheme, so creating
// one fails as Android does for an unsupported scheme.
namespace Android.Media
{
	public sealed partial class MediaDrm : Java.Lang.Object
	{
		public const string PropertyDeviceUniqueId = "deviceUniqueId";

		public MediaDrm(Java.Util.UUID uuid)
		{
			throw new UnsupportedSchemeException("Failed to instantiate drm object.");
		}

		public byte[] GetPropertyByteArray(string propertyName) => null;
	}
}
