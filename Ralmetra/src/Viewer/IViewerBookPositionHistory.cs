/*
 * Declares a stack-like position history with change notification, taking an EpubPosition or its
 * encoded long and reading back options through Peek, Pop and LastPosition.
 */
using System.ComponentModel;
using Ralmetra.Core.Epub;
using Ralmetra.ViewModels;
using Optional;
using Optional.Linq;

namespace Ralmetra.Viewer
{
    public interface IViewerBookPositionHistory : INotifyPropertyChanged
    {
        int Capacity { get; }
        int Count { get; }
        bool HasItems { get; }
        Option<EpubPosition> LastPosition { get; }
        Option<EpubPosition> Peek();
        Option<EpubPosition> Pop();
        bool Push(long encodedEpubPosition);
        bool Push(EpubPosition epubPosition);
    }
}
