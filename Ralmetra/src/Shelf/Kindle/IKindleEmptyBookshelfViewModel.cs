/*
 * Declares the empty-shelf placeholder with its text and action; UpdateEmptyView asks it to
 * recompute them.
 */
using System.Windows.Input;

namespace Ralmetra.Shelf.Kindle
{
    public interface IKindleEmptyBookshelfViewModel
    {
        string Text { get; }
        string ActionText { get; }
        ICommand ActionCommand { get; }
        void UpdateEmptyView();
    }
}
