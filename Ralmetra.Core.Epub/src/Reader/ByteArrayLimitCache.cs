/*
 * Size-limited byte-array cache that counts each array's length in bytes, with null as zero.
 */
namespace Ralmetra.Core.Epub.Reader
{
    public class ByteArrayLimitCache : ByteLimitCache<byte[]>
    {
        public ByteArrayLimitCache () : base()
        {
        }

        protected override int GetItemSize(byte[] item)
        {
        	if (item == null)
                return 0;
            return item.Length;
        }
    }
}
