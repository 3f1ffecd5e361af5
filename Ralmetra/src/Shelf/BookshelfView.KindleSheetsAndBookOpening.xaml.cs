/*
 * Drives two bookshelf interactions: showing the Kindle filter sheet, and opening a shelf item
 * that the user picked. The filter path builds a sheet and its manager from the current filter
 * builder, then waits on both to decide whether to dismiss the dialog, hide the sheet, or both.
 * The opening path finds the item by catalog id and routes it by item type and Kindle sync state
 * to the details sheet, a friend's device file, or a download-then-sync flow.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmetra.Core.Audio.Services;
using Ralmetra.Kindle.Domain.UseCases.Sync;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Domain.BookService;
using Ralmetra.Mobile.Domain.CancellationTokenHelpers;
using Ralmetra.Mobile.Domain.Catalog;
using Ralmetra.Mobile.Domain.Catalog.CatalogBuilders;
using Ralmetra.Mobile.Domain.KindleShelf.CloudFiles;
using Ralmetra.Mobile.Domain.Library;
using Ralmetra.Mobile.Domain.Localization;
using Ralmetra.Mobile.Domain.Netlibrary;
using Ralmetra.Mobile.Domain.Netlibrary.BookButtons;
using Ralmetra.Mobile.Domain.Profile;
using Ralmetra.Mobile.Domain.ReadBookCatalogs;
using Ralmetra.Mobile.Domain.ReadBookWrapper;
using Ralmetra.Mobile.Domain.Reader;
using Ralmetra.Mobile.Domain.Settings;
using Ralmetra.Mobile.Domain.Shelf;
using Ralmetra.Mobile.Platform.Energy;
using Ralmetra.Mobile.Platform.Library;
using Ralmetra.Mobile.Platform.Reader;
using Ralmetra.Mobile.Platform.Settings;
using Ralmetra.Mobile.UI.Common;
using Ralmetra.Mobile.UI.Controls.ListsInDevelopment;
using Ralmetra.Mobile.UI.Library;
using Ralmetra.Mobile.UI.Reader;
using Ralmetra.Shelf.BookButtons;
using Ralmetra.Shelf.Bookshelf;
using Ralmetra.Shelf.Common;
using Ralmetra.Shelf.Extensions;
using Ralmetra.Shelf.KindleFilters;
using Ralmetra.Shelf.KindleSync;
using Ralmetra.Shelf.KindleSync.Common;
using Ralmetra.Shelf.Library;
using Ralmetra.Shelf.Librios;
using Ralmetra.Shelf.OnBoarding;
using Ralmetra.Shelf.Progress;
using Ralmetra.Shelf.Service;
using Ralmetra.Shelf.Services;
using Ralmetra.Shelf.Services.Bookshelf;
using Ralmetra.Shelf.Sort;
using Ralmetra.Shelf.SortAndMenu;
using Ralmetra.Shelf.UI;
using Ralmetra.Shelf.UI.Controls;
using Ralmetra.Shelf.UI.Utils;
using Ralmetra.Mobile.Kindle.Domain;
using Ralmetra.Mobile.Kindle.Domain.UseCases;
using Ralmetra.Mobile.Kindle.Domain.UseCases.Local;
using Ralmetra.Shelf.Books;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Mobile.Db.Data;
using Ralmetra.Mobile.Domain.Netlibrary.Certificates;
using Ralmetra.Mobile.Domain.Netlibrary.CheckLend;
using Ralmetra.Mobile.Platform.Http;
using Ralmetra.Mobile.Platform.Netlibrary;
using Ralmetra.Mobile.UI.Netlibrary;
using Ralmetra.Shelf.Services.OpenFriends;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Optional;
using Prism.Navigation;
using Ralmetra.Mobile.Common;
using System.Collections.Immutable;
using Ralmetra.Mobile.Domain.Search;
using Ralmetra.Mobile.Domain.Tasks;
using Ralmetra.Shelf.Settings.Domain.Controller;
using Ralmetra.Shelf.ShelfDropDwonMenu;
using Microsoft.Maui.Layouts;
using Sentry;
using Ralmetra.Shelf.Energy;
using Ralmetra.Mobile.Platform.Logging;
using Ralmetra.Shelf.Search;
using Ralmetra.Shelf.Filters;

namespace Ralmetra.Shelf
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BookshelfView : ContentView, IBookshelfOnBoardingTarget, IDisposable
	{
		/// <summary>
		/// Replaces any previous sheet and manager pair: the old manager is disposed before the new
		/// pair is built, so only the newest pair is referenced by the fields that ShowSheetsAsync
		/// reads.
		/// </summary>
		private void KindleFiltersLayout_OnAddFilterCommand(ICommand addFilterCommand)
		{
			_kindleFilterSheetManager?.Dispose();
			var filters = _shelfContentView.KindleFilterVmService.Builder.GetKindleFilters(addFilterCommand);
			(_kindleFilterSheet, _kindleFilterSheetManager) = _kindleFilterSheetService.GetKindleFilterSheets(filters);
			ShowSheetsAsync();
		}

		private void KindleFiltersLayout_OnSheetViewClicked(object sender, EventArgs e)
		{
			ShowSheetsAsync();
		}

		/// <summary>
		/// Runs as async void, so nothing awaits it and its exceptions are not returned to callers;
		/// it needs the sheet and manager fields to have been set by the add-filter handler first.
		/// </summary>
		private async void ShowSheetsAsync()
		{
			var task1 = Task.Run(() => _kindleFilterSheetManager!.DialogInitCompleted.FirstAsync().ToTask());
			var task2 = Task.Run(() => _kindleFilterSheet!.ShowSheet().FirstAsync().ToTask());
			// Finishes only after task1 has, so the race below ends either when the sheet's first
			// emission arrives or when the manager's init completes.
			var task3 = task1.ContinueWith(async o => { if (o.Result.IsSelected) await task1;  }).Unwrap();
			
			// WhenAny does not rethrow a faulted task, so a failure in either task still lets the
			// checks below run.
			_ = await Task.WhenAny(task2, task3);

			// Both checks are independent: if both tasks have finished by now, the dialog is
			// dismissed and the sheet is hidden.
			if (task2.IsCompleted)
				_kindleFilterSheetManager?.DismissDialog();

			if (task1.IsCompleted)
				_kindleFilterSheet?.HideSheetAsync();
		}
	}

	partial class BookshelfView
	{
		/// <summary>
		/// Does nothing when no shelf view model is present or when the type or sync status matches
		/// none of the cases below.
		/// </summary>
		private void OpenBook(int? readBookCatalogId, bool forceDetails)
		{
			var title = _shelfContentView.KindleShelfViewModel.Select(o => o?.Books.FirstOrDefault(x => x.ReadBookCatalogId == readBookCatalogId));

			if (title.HasValue)
			{
				switch (title!.Value!.Type)
				{
					case BookshelfItemType.Library:
					{
						DisplayLibrioBookAsync((ProgressBookAndCatalogSt)title.Value.Book, title.Value.MiniatureUri,
							forceDetails);
						break;
					}

					case BookshelfItemType.KindleShelf:
					{
						var model = (BookKindleShelfModel)title.Value.Book;

						// A book tied to a device is opened from that device through the friends
						// sync service, whatever its sync status.
						if (model.Device is not null)
						{
							OpenFriendsSyncService.DisplayKindleFileAsync(model.Device, model.KindleBook);
							break;
						}

						switch (model.SyncStatus)
						{
							case (int)KindleSyncStatus.Synchronized:
							{
								// A synchronized Kindle book has a local book, which is converted
								// and shown the same way as a library item.
								DisplayLibrioBookAsync(model.Book!.ToProgressBookAndCatalogSt(), title.Value.MiniatureUri,
									forceDetails);
								break;
							}

							case (int)KindleSyncStatus.NotSynchronized:
							{
								TryDownloadKindleFile(model);
								break;
							}
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Opens the download sheet at once, then checks the cloud file; only on success does it
		/// close the modal and start the sync with the handler's token.
		/// </summary>
		private void TryDownloadKindleFile(BookKindleShelfModel book)
		{
			var kindleDownload = _navigationService.UriBuilder()
				.Path(LibraryUiNavigation.KindleSyncDownload)
				.Query(nameof(KindleSyncDialogArgs), new KindleSyncDialogArgs { Title = book!.KindleBook.Title })
				.CreateUri();

			_navigationService.ShowSheetAsync(kindleDownload);

			try
			{
				// The returned task is discarded, so the catch below sees only exceptions thrown
				// while the chain is built and started; later failures go through the error
				// reporter.
				_ = _checkKindleFileContext.Handle(
						new KindleFileRequest(book.KindleBook!.Catalog.Name, book.KindleBook.Title), CancellationToken.None)
					.ReportErrors(_errorReporter).OnSuccess(async (o, t) =>
						{
							_navigationService.HideModal();
							await _kindleSyncContext!.Handle(book.KindleBook, t);
						})
					.ExecuteAsync();
			}
			catch (Exception e)
			{
				SentrySdk.CaptureException(e);
			}
		}

		private void DisplayLibrioBookAsync(ProgressBookAndCatalogSt book, string? uri, bool forceDetails)
		{
			// For a uri of "a.jpg" the query becomes "?miniature=a.jpg"; a null uri gives an empty
			// miniature value.
			var sDetailsUri = new Uri($"{BookNavigations.Details}?miniature={uri}");

			var detailsUri = _navigationService.UriBuilder().EndPointUri(sDetailsUri)
				.AddParameter(nameof(IHaveDisplayBook.Book), book)
				.AddParameter(nameof(ShelfBookButtonsBuilder.ButtonUri),
					ShelfBookButtonModifierPattern.ExpandableButtonsSheetUri)
				.CreateUri();

			// When the book menu exists, the shelf source is switched to Library and the details
			// sheet is shown on the menu's next state change. This is separate from the
			// forceDetails choice below.
			if (_bookMenuVm.IsSetted)
			{
				if (!_booksSelectedSourceSubject.IsDisposed)
					_booksSelectedSourceSubject.OnNext(BookshelfItemType.Library);

				_ = _bookMenuVm.Value.StateOnChanged.FirstAsync()
					.Subscribe(_ => _ = _detailsViewNavigationService.ShowSheetAsync(detailsUri));
			}

			// forceDetails skips the usual shelf-item handling and goes straight to the details
			// sheet.
			_ = forceDetails
				? _detailsViewNavigationService.ShowSheetAsync(detailsUri)
				: OpenBookshelfItem.DisplayAsync(_navigationService, book.Book);
		}
	}
}
