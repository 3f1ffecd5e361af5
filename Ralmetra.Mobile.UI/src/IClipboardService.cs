/*
 * Declares a single operation that stores a string as clipboard text.
 */
namespace Ralmetra.Mobile.UI;

public interface IClipboardService
{
    void StoreText(string text);
}
