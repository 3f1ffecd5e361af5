// Stand-in for Mono.Android's Java.IO.BufferedOutputStream: buffers writes to another stream;
// Close flushes and closes it.
using System.IO;

namespace Java.IO
{
	public partial class BufferedOutputStream : OutputStream
	{
		public BufferedOutputStream(OutputStream @out) : base(new BufferedStream(@out.BaseStream)) { }
	}
}
