/*
 * Declares settable foreground, background and highlight colors plus a read-only default flag.
 */
namespace Ralmetra.Core.Epub.Reader
{
	public interface IEpubColorConfig
	{
		bool UseDefault { get; }

		EpubColor ForegroundColor { get; set; }

		EpubColor BackgroundColor { get; set; }

		EpubColor HighlightColor { get; set; }
	}
}
