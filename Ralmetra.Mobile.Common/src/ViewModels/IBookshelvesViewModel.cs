/*
 * Declares what a bookshelf screen binds to: the item list, view mode and type filter, the current
 * selection and mode flags, and commands for removing, picking, renaming and rating items. It
 * extends INotifyPropertyChanged and also offers property changes as an observable stream of
 * strings.
 */
namespace Ralmetra.Mobile.Common.ViewModels
{
	using System;
	using System.Collections.ObjectModel;
	using System.Threading.Tasks;
	using Ralmetra.Mobile.Common.Bookshelves;
	using Ralmetra.Mobile.Common.Bookshelves.Models;
	using Ralmetra.Mobile.Dialogs;
	using System.ComponentModel;

	public interface IBookshelvesViewModel : INotifyPropertyChanged
	{
		long? PendingScrollToBookId { get; set; }

		long? PendingScrollToCollectionId { get; set; }

		bool PendingScrollToTop { get; set; }

		int MaxCollectionNameLength { get; }

		ReadOnlyCollection<BookshelfItem> Items { get; }

		bool IsRefreshingItems { get; }

        BookshelfViewMode ViewMode { get; }

        BookshelfItemTypeFilter ItemTypeFilter { get; }

		CollectionBookshelfItem SelectedCollection { get; }

		BookBookshelfItem SelectedBook { get; }

		void PopViewState();

		bool ScrollAfterDownload { get; set; }

		bool IsInEditMode { get; }

		bool IsInPickingMode { get; }

		bool HasSelectedCollection { get; }

		bool HasSelectedBook { get; }

		bool CanEditCurrentCollectionName { get; }

		string CurrentCollectionName { get; set; }

		/// <summary>
		/// force defaults to true, so a call with no argument requests a forced refresh.
		/// </summary>
		void RequestItemsRefresh(bool force = true);

		void ShowRemoveDialog(BookshelfItem item);

		void EnterPickingMode(BookshelfItem item);

		void TogglePickingSelection(BookshelfItem item);

		bool UpdateCurrentCollectionName();
		
		void TouchCover(BookshelfItem item);

		/// <summary>
		/// Checks a single character, not a whole name, and returns a ValidatorResult.
		/// </summary>
		Func<char, ValidatorResult> CollectionNameValidator { get; }

		IObservable<string> PropertyChangedStream { get; }

		void SwitchToEditMode();

		void SwitchToBasicMode();

		void ShowBooks();

		void ShowCollections();

		/// <summary>
		/// This is the only member returning a Task, and it takes a version-info id rather than a
		/// BookshelfItem.
		/// </summary>
		Task RemoveFromShelf(long versionInfoId, bool moveToTrash);

		void MarkAsRead(long itemId, string imageUrl, bool isLocal);
		void ShowUserRatingDialog(long itemId, string imageUrl, int previousUserRating);
	}
}
