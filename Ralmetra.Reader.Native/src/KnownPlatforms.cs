/*
 * Identifiers for device families, returned by IPlatform.CssOverride.
 */
namespace Ralmetra.Reader.Native
{
	public enum KnownPlatforms
	{
		iLiad_2nd_Edition = 1,
		Boox = 2,
		Netronix_Cookie = 3,
		PC = 107,
		ANDROID = 108,
		WINDOWS_PHONE = 109,
		Unknown = 110,
		DR1000S = 111
	}
}
