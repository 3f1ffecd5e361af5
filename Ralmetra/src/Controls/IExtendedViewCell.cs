/*
 * Cell hooks: set up content for a row index, with a scrolling flag, and a scroll-stop notice.
 */
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

public interface IExtendedViewCell
{
    void OnSetupContent(int index, bool isListScrolling);
    void OnListScrollStop();
}
