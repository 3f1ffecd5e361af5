namespace Ralmetra.Reader.Native
{
	/// <summary>
	/// The platform the reader runs on; the host sets it at start-up.
	/// </summary>
	public static class Platform
	{
		public static IPlatform Instance { get; set; }
	}
}
