// Stand-in for Mono.Android's Android.Content.Res.Resources (the older engine's member): a raw
// resource's bytes by id, as the host registered them; an id with no value throws
// NotFoundException as Android does.
using System.IO;

namespace Android.Content.Res
{
	public partial class Resources
	{
		public Stream OpenRawResource(int id) => new MemoryStream(Value<byte[]>(id), false);
	}
}
