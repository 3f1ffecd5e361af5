// Stand-in for Java.Interop's IJavaPeerable: a managed object that stands for a Java object (here every
// Java.Lang.Object, whose handle names it).
namespace Java.Interop
{
	public interface IJavaPeerable
	{
	}
}
