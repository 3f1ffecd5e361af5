/*
 * Action panel with settable title and description text.
 */
namespace Ralmetra.Dashboard.Panels;

public interface IInfoPanel: IActionPanel
{
    string Title { get; set; }
    string Description { get; set; }
}
