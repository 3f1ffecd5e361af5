namespace Ralmetra.Reader.Native
{
	/// <summary>
	/// Settings the host passes to Init: where the databases and files live, and platform-specific
	/// arguments in the order the platform reads them.
	/// </summary>
	public class NativeConfigOverride
	{
		public string DbDirectory { get; set; }
		public string FilesDirectory { get; set; }
		public object[] AdditionalArgs { get; set; }
	}
}
