/*
 * Declares the quote tab list, shaped like the bookmark list but typed on QuoteItemModel.
 */
using System;
using System.Windows.Input;
using Ralmetra.Mobile.UI;
using Optional;

namespace Ralmetra.Viewer.Toc
{
    public interface IQuoteListViewModel : IBaseTocListModel<QuoteItemModel>, IViewerTab, IDisposable
    {
        void Init();
        void LoadQuotes();
        ICommand RemoveTextFragmentCommand { get; }
    }
}
