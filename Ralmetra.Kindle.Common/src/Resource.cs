/*
 * Resource class deriving from the Android designer Resource type, with an empty constructor.
 */
namespace Ralmetra.Kindle.Common{
	public class Resource  : _Microsoft.Android.Resource.Designer.Resource  {
		
		
		public Resource() {
		}
	}
	
	
}
