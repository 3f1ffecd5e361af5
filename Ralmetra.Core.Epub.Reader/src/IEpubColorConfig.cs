/*
 * Reader color settings with a flag for default colors, plus Initialize and Save calls.
 */
namespace Ralmetra.Core.Epub.Reader
{
    public interface IEpubColorConfig
    {
        bool UseDefault { get; set; }
        EpubColor ForegroundColor { set; get; }
        EpubColor BackgroundColor { set; get; }
        EpubColor HighlightColor { set; get; }
        void Initialize();
        void Save();
    }
}
