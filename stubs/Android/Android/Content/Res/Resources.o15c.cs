// Stand-in for Mono.Android's Android.Content.Res.Resources (the older app's members): a raw resource's bytes as a
// stream (the host sets them as a byte array; an id with none throws NotFoundException, as Android's does).
using System.IO;

namespace Android.Content.Res
{
	public partial class Resources
	{
		public Stream OpenRawResource(int id) => new MemoryStream(Value<byte[]>(id), false);
	}
}
