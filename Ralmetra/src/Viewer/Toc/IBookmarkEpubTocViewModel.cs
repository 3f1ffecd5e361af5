/*
 * Declares a bookmark item that adds a title, a location and a publication id to the shared
 * fragment fields. It also declares a bookmark tab list that can be initialised, loaded and asked
 * to remove a fragment.
 */
using System;
using System.Windows.Input;
using Ralmetra.Mobile.UI;
using Optional;

namespace Ralmetra.Viewer.Toc
{
    public interface IBookmarkItemModel : ITextFragmentItemModel
    {
        string Title { get;  }
        string LocationInPublication { get; }
        Guid PublicationLocalId { get; }
    }
    
    /// <summary>
    /// Lists the concrete BookmarkItemModel, not IBookmarkItemModel.
    /// </summary>
    public interface IBookmarkListViewModel : IBaseTocListModel<BookmarkItemModel>, IViewerTab, IDisposable
    {
        void Init();
        void LoadBookmarks();
        ICommand RemoveTextFragmentCommand { get; }
    }
}
