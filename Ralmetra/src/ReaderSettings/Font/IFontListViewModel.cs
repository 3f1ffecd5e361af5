using Ralmetra.Viewer.Font;

namespace Ralmetra.ReaderSettings.Font
{
    /// <summary>
    /// The reader's font list.
    /// </summary>
    public interface IFontListViewModel : ISettingsListViewModel<ViewerFont>
    {
    }
}
