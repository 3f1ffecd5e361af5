using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client.Log;
using Optional;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// The positions the reader left by a jump (contents, search, percent), newest on top; the
    /// oldest is dropped when Capacity is passed, and a position equal to the top is not pushed
    /// again.
    /// </summary>
    public class ViewerBookPositionHistory : BindableBase, IViewerBookPositionHistory
    {
        private readonly ILogService _logService;
        private readonly LinkedList<EpubPosition> _positions = new LinkedList<EpubPosition>();

        public ViewerBookPositionHistory(ILogService logService)
        {
            _logService = logService ?? throw new ArgumentNullException(nameof(logService));
        }

        public int Capacity => 20;

        public int Count => _positions.Count;

        public bool HasItems => _positions.Count > 0;

        public Option<EpubPosition> LastPosition => Peek();

        public Option<EpubPosition> Peek() =>
            _positions.Count > 0 ? _positions.Last.Value.Some() : Option.None<EpubPosition>();

        public Option<EpubPosition> Pop()
        {
            var last = Peek();
            last.MatchSome(_ =>
            {
                _positions.RemoveLast();
                RaiseChanged();
            });
            return last;
        }

        public bool Push(long encodedEpubPosition) => Push(EpubPosition.decodePosition(encodedEpubPosition));

        public bool Push(EpubPosition epubPosition)
        {
            if (epubPosition == null) throw new ArgumentNullException(nameof(epubPosition));

            if (Peek().Exists(last => last.chapterIndex == epubPosition.chapterIndex && last.position == epubPosition.position))
            {
                return false;
            }

            _positions.AddLast(epubPosition);
            if (_positions.Count > Capacity)
            {
                _positions.RemoveFirst();
            }

            _logService.Debug(this, $"Push {epubPosition}, {Count} positions");
            RaiseChanged();
            return true;
        }

        private void RaiseChanged()
        {
            RaisePropertyChanged(nameof(Count));
            RaisePropertyChanged(nameof(HasItems));
            RaisePropertyChanged(nameof(LastPosition));
        }
    }
}
