/*
 * Size-limited string cache that measures each string by its character count.
 */
namespace Ralmetra.Core.Epub.Reader
{
	public class StringByteLimitCache : ByteLimitCache<string>
	{
		public StringByteLimitCache() : base()
		{
		}

        protected override int GetItemSize(string item)
        {
            if (item == null)
                return 0;
            return item.Length;
        }
	}
}
