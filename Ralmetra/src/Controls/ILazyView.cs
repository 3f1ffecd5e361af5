/*
 * View with settable content, a load call and a read-only flag reporting whether content is
 * loaded.
 */
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

public interface ILazyView
{
    View Content { get; set; }

    bool IsContentLoaded { get; }

    void LoadView();
}
