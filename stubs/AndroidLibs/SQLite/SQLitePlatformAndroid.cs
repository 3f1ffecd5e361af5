// Stand-in for SQLite.Net-PCL's platform interface (SQLite.Net.Interop) and its Xamarin.Android
// platform (SQLite.Net.Platform.XamarinAndroid), neither served: the older app's module
// (RalmetraModule) registers the pair, and nothing in the tree resolves it or opens a SQLite.Net
// connection (the audiobooks' tables go through sqlite-net-pcl), so no member is called.
namespace SQLite.Net.Interop
{
	public interface ISQLitePlatform
	{
	}
}

namespace SQLite.Net.Platform.XamarinAndroid
{
	public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform
	{
	}
}
