using System;
using Prism.Mvvm;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Viewer.Toc
{
    /// <summary>
    /// One entry of the book's contents: its chapter, its depth in the contents tree and where it
    /// lies relative to the chapter being read.
    /// </summary>
    public class ViewerTocItemModel : BindableBase
    {
        private TocItemPosition _position;

        public ViewerTocItemModel(TocItem tocItem, IChapter chapter)
        {
            TocItem = tocItem ?? throw new ArgumentNullException(nameof(tocItem));
            Chapter = chapter ?? throw new ArgumentNullException(nameof(chapter));
        }

        public TocItem TocItem { get; }

        public IChapter Chapter { get; }

        public string Title => Chapter.Title;

        /// <summary>
        /// 1 at the top level of the contents, one more per level below.
        /// </summary>
        public int Depth => TocItem.Depth;

        public TocItemPosition Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }
    }
}
