// Stand-in for Mono.Android's Java.Lang.ClassLoader: loads a class by its name from the loaded
// assemblies (a vendor's platform class, absent here, is not found, as on other devices).
namespace Java.Lang
{
	public abstract partial class ClassLoader : Object
	{
		internal static readonly ClassLoader App = new AppClassLoader();

		public Class LoadClass(string name) => Class.ForName(name);

		sealed class AppClassLoader : ClassLoader
		{
		}
	}
}
