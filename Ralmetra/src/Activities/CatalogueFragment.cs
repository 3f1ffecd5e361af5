/*
 * Runs the catalogue screen: a top bar and a grid child fragment, a news/bestsellers switch, a
 * format filter button, and three display modes (basic, search, category) kept in a view model
 * taken from the host activity. Every mode change ends in BindData, which picks the sort order,
 * search text or category id and audio filter, then forwards them to the grid's own BindData. The
 * grid may attach before or after OnActivityCreated, so the attach flags decide which of the two
 * calls InitView. Country changes, unlimited-access changes and brand changes come from
 * subscriptions made in OnViewCreated and are checked again in OnResume, and each of these can
 * trigger a reload. Back presses run one pending action set by the mode entered last, then clear
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ralmetra.AudioServices;
using Ralmetra.Controls;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Extensions;
using Ralmetra.Fragments;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Model;
using Ralmetra.ViewModel;
using ImageButton = global::Android.Widget.ImageButton;
using ProgressBar = global::Android.Widget.ProgressBar;
using Rect = global::Android.Graphics.Rect;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
	using Log = Ralmetra.Core.Utils.Diag.Log;
	/// <summary>
	/// Gets grid attach and detach callbacks, top bar callbacks, and scroll requests through the
	/// three interfaces it implements.
	/// </summary>
	public class CatalogueFragment : BaseFragment, CatalogueGridFragment.ICatalogueGridAttachDeattachHandler,
		CatalogueTopBar.ICatalogueTopBarHandler, IScrollableFragment
	{
		#region Fields

		public const string Tag = "CatalogueFragment";
		private bool _isTablet;
		/// <summary>
		/// True while the category list is shown. It sends scrolling to that list and makes
		/// OnDestroyView hide it.
		/// </summary>
		private bool _isCategories;
		/// <summary>
		/// False when OnActivityCreated had to add a new grid fragment. InitView then forces a
		/// reload, because that grid has nothing loaded yet.
		/// </summary>
		private bool alreadyOpened;

		/// <summary>
		/// Set in OnAttach only when the activity implements the interface, otherwise null. It is
		/// cleared again in OnDetach.
		/// </summary>
		Interfaces.ICategoryListCommandHandler _categoryListCmdHandler;
		/// <summary>
		/// One-shot back action. BackClick and OnCatalogueTopBarBackButtonClick run it once and
		/// then null it.
		/// </summary>
		Action _backButtonAction;

		private CompositeDisposable _countryLocDisposable;

		/// <summary>
		/// Set when the country changes. SetBasicView ORs it into force and clears it only when the
		/// grid reports a successful bind, so a bind that returned false is retried the next time
		/// the basic view is set.
		/// </summary>
		private bool _pendingReloadOnCountryChange = false;

		private FormatFilterOnTouchListener _filterOnTouchListener;

		private CompositeDisposable _unlimitedAccessChangeDisposable;
		/// <summary>
		/// Set in OnActivityCreated when the grid has not attached yet, so that
		/// OnCatalogueGridAttach runs InitView instead.
		/// </summary>
		private bool _initViewOnGridAttach;
		private bool _isCatalogueGridAttached;
		private CatalogueGridFragment _catalogueGridFragment;

		/// <summary>
		/// The button icon for each format filter. UpdateFormatFilterIcon uses the indexer, so a
		/// filter value missing from this map throws KeyNotFoundException.
		/// </summary>
		private readonly IDictionary<CatalogueFormatFilter, int> _filterIcons = new Dictionary<CatalogueFormatFilter, int>
		{
			{CatalogueFormatFilter.All, Ralmetra.Resource.Drawable.icon_filter_all},
			{CatalogueFormatFilter.Ebooks, Ralmetra.Resource.Drawable.icon_filter_epubs},
			{CatalogueFormatFilter.Audiobooks, Ralmetra.Resource.Drawable.icon_filter_audio},
			{CatalogueFormatFilter.Synchrobooks, Ralmetra.Resource.Drawable.icon_filter_beta}
		};

		/// <summary>
		/// Kept so OnDetach can dispose the filter dialog subscription.
		/// </summary>
		private IDisposable _formatFilterDialogSubscription;

		/// <summary>
		/// Null until the first OnResume. After that it holds the access value seen last, which is
		/// compared with the config to detect a change.
		/// </summary>
		private UnlimitedAccess? _unlimitedAccess;
		/// <summary>
		/// Both fields are static, so they are shared by every instance and survive when the
		/// fragment is recreated. The culture lets OnActivityCreated detect a language change, and
		/// the country lets ReloadOnCountryChange ignore repeated notices for the same country.
		/// </summary>
		private static CultureInfo _currentCulture = Localize.GetCurrentCultureInfo();
		private static Country _lastCountry = CountryConvert.FromISOCode(Config.Instance.Country);
		private string _userBrand;
		#endregion

		#region Properties

		private CatalogueViewModel ViewModel { get; set; }


		/// <summary>
		/// Each view property runs FindViewById again on every access and returns null while no
		/// view exists.
		/// </summary>
		private LinearLayout CatalogueMainLayout
			=> View?.FindViewById<LinearLayout>(Resource.Id.CatalogueMainLayout);


		private LinearLayout SearchResultLayout
			=> View?.FindViewById<LinearLayout>(Resource.Id.SearchResultLayout);


		private ViewGroup SwitchContainer
			=> View?.FindViewById<ViewGroup>(Resource.Id.switchContainer);


		/// <summary>
		/// The tags used by these child-fragment lookups must match the ones used when the
		/// fragments are added in OnActivityCreated.
		/// </summary>
		private CatalogueTopBar CatalogueTopBarFragment =>
			ChildFragmentManager.FindFragmentByTag("CatalogueTopBarFragment") as CatalogueTopBar;


		private Ralmetra.Controls.Switch SwitchButtons => View?.FindViewById<Ralmetra.Controls.Switch>(Resource.Id.switchButtons);


		private TextView SearchText
			=> View?.FindViewById<TextView>(Resource.Id.searchText);


		private TextView CategoryName
			=> View?.FindViewById<TextView>(Resource.Id.categoryName);


		private CatalogueGridFragment Grid =>
			ChildFragmentManager.FindFragmentByTag("CatalogueGridFragment") as CatalogueGridFragment;


		private ProgressBar ProgressBar => View?.FindViewById<ProgressBar>(Resource.Id.progressBar);


		private TextView SearchPhraseCaption
			=> View?.FindViewById<TextView>(Resource.Id.searchPhraseCaption);


		private ImageButton FormatFilterButton => View?.FindViewById<ImageButton>(Resource.Id.CatalogueFragment_FormatFilterIcon);

		/// <summary>
		/// Resolved from the container on every access, not cached.
		/// </summary>
		private static ILocalize Localize => IoCContainer.Instance.Resolve<ILocalize>();

		private ICountryLocator CountryLocator => IoCContainer.Instance.Resolve<ICountryLocator>();

		private IScheduleProvider ScheduleProvider => IoCContainer.Instance.Resolve<IScheduleProvider>();

		/// <summary>
		/// Looked up in the activity's fragment manager, not in ChildFragmentManager.
		/// </summary>
		private CategoryListFragment CategoryListFragment =>
			Activity?.SupportFragmentManager?.FindFragmentByTag("CategoryListFragment") as CategoryListFragment;

		private ISyncManager SyncManager => IoCContainer.Instance.Resolve<ISyncManager>();


		#endregion

		#region CONSTRUCTORS

		public CatalogueFragment()
		{
		}

		public CatalogueFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) :
			base(javaReference, transfer)
		{
		}

		#endregion

		#region ANDROID LIFESTYLE

		public override void OnAttach(global::Android.App.Activity activity)
		{
			base.OnAttach(activity);
			_categoryListCmdHandler = activity as Interfaces.ICategoryListCommandHandler;
		}

		public override void OnDetach()
		{
			base.OnDetach();
			_categoryListCmdHandler = null;
			_formatFilterDialogSubscription?.Dispose();
			_formatFilterDialogSubscription = null;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.CatalogueFragment, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			_countryLocDisposable = new CompositeDisposable();

			// Both subscriptions are observed on the UI scheduler and live from view creation
			// until OnDestroyView disposes them.
			_countryLocDisposable.Add(CountryLocator
				.ObserveCountryChange()
				.ObserveOn(ScheduleProvider.UiScheduler)
				.Subscribe(country => { ReloadOnCountryChange(country); }));

			_unlimitedAccessChangeDisposable = new CompositeDisposable();

			_unlimitedAccessChangeDisposable.Add(SyncManager.ObserveUnlimitedAccessChange()
				.ObserveOn(ScheduleProvider.UiScheduler)
				.Subscribe(ea =>
				{
					// Reloads only when the access flag or the brand actually changed; a notice
					// with both unchanged does nothing.
					if (ea.HadAccessBefore != ea.HasAccess || ea.LastUserBrand != ea.CurrentUserBrand)
					{
						ReloadOnUnlimitedAccessChange();
					}
				}));
		}

		private void ReloadOnUnlimitedAccessChange()
		{
			// Rebinds the current books type without force, so the grid decides whether to fetch
			// again.
			Activity.RunOnUiThread(() =>
			{
				BindData(ViewModel.BooksType);
			});
		}

		private void ReloadOnCountryChange(Country country)
		{
			// A notice repeating the current country clears any pending reload and stops here.
			if (_lastCountry == country)
			{
				_pendingReloadOnCountryChange = false;
				return;
			}
			_lastCountry = country;
			_pendingReloadOnCountryChange = true;
			// If the view model, the grid or the activity is missing, only the pending flag stays
			// set. For example, a change while the grid is detached is picked up by the next
			// SetBasicView.
			if (ViewModel != null && _catalogueGridFragment != null && Activity != null)
			{
				// The format filter is reset to All before the forced return to the basic view.
				ViewModel.FormatFilter = CatalogueFormatFilter.All;
				UpdateFormatFilterIcon(ViewModel.FormatFilter, false);
				Activity.RunOnUiThread(() =>
				{
					SetBasicView(true, _catalogueGridFragment);
				});
			}
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			// True when the culture differs from the one recorded by the previous instance. It is
			// passed as force only when the grid is already attached at this point.
			var changed = !_currentCulture.Equals(Localize.GetCurrentCultureInfo());
			_currentCulture = Localize.GetCurrentCultureInfo();

			_filterOnTouchListener = new FormatFilterOnTouchListener(this);

			FormatFilterButton.SetOnTouchListener(_filterOnTouchListener);

			// The host must be a TabsFragmentActivity; with any other activity the cast yields
			// null and the member access throws.
			ViewModel = (Activity as TabsFragmentActivity).CatalogueViewModel;
			_isTablet = Resources.GetBoolean(Resource.Boolean.tablet);

			// The top bar and the grid are added in two separate transactions. Commit is
			// asynchronous, so Grid can still be null right after it.
			var transaction = ChildFragmentManager.BeginTransaction();

			if (CatalogueTopBarFragment == null)
			{
				var fragment = new CatalogueTopBar();
				transaction.Add(Resource.Id.CatalogueTopBarContainer, fragment, "CatalogueTopBarFragment");
			}

			transaction.Commit();

			transaction = ChildFragmentManager.BeginTransaction();

			alreadyOpened = true;
			if (Grid == null)
			{
				alreadyOpened = false;
				var fragment = new CatalogueGridFragment();
				transaction.Add(Resource.Id.CatalogueFragment_GridFragmentContainer, fragment, "CatalogueGridFragment");
			}

			transaction.Commit();

			// Position 0 is News and position 1 is Bestsellers. InitSwitchState and OnResume rely
			// on that order.
			SwitchButtons.AddButton(StringResources.SwitchButtonNews, NewsClick);
			SwitchButtons.AddButton(StringResources.SwitchButtonBestsellers, BestsellersClick);

			FormatFilterButton.Click += FormatFilterButton_Click;

			InitSwitchState(ViewModel.BooksType);
			UpdateFormatFilterIcon(ViewModel.FormatFilter, false);


			// If the grid is not attached yet, OnCatalogueGridAttach runs InitView when it
			// arrives. Otherwise InitView runs here, forced by a culture change.
			_initViewOnGridAttach = !_isCatalogueGridAttached;

			if (_isCatalogueGridAttached)
			{
				InitView(_catalogueGridFragment, changed);
			}
		}

		private void UpdateFormatFilterIcon(CatalogueFormatFilter viewModelFormatFilter, bool toggled)
		{
			var resourceId = _filterIcons[viewModelFormatFilter];
			FormatFilterButton?.SetImageResource(resourceId);
		}

		void FormatFilterButton_Click(object sender, EventArgs e)
		{
			ShowFormatFilterDialog();
		}

		private void ShowFormatFilterDialog()
		{
			// Marked before the dialog opens, so OnResume on a tablet can show the dialog again if
			// the fragment resumed mid-selection.
			ViewModel.FormatSelectionInProgress = true;
			// The four options use Index values that match their list positions. All uses a
			// separate options icon, while the others reuse the button icons.
			var items = new List<AndroidDialogListItem<CatalogueFormatFilter>>
			{
				new AndroidDialogListItem<CatalogueFormatFilter>
				{
					Content = StringResources.FormatOption_All,
					Index = 0,
					IconResource = Ralmetra.Resource.Drawable.icon_filter_options_all,
					ContentItem = CatalogueFormatFilter.All
				},
				new AndroidDialogListItem<CatalogueFormatFilter>
				{
					Content = StringResources.FormatOption_Ebooks,
					Index = 1,
					IconResource = _filterIcons[CatalogueFormatFilter.Ebooks],
					ContentItem = CatalogueFormatFilter.Ebooks
				},
				new AndroidDialogListItem<CatalogueFormatFilter>
				{
					Content = StringResources.FormatOption_Audiobooks,
					Index = 2,
					IconResource = _filterIcons[CatalogueFormatFilter.Audiobooks],
					ContentItem = CatalogueFormatFilter.Audiobooks
				},
				new AndroidDialogListItem<CatalogueFormatFilter>
				{
					Content = StringResources.FormatOption_Synchrobooks,
					Index = 3,
					IconResource = _filterIcons[CatalogueFormatFilter.Synchrobooks],
					ContentItem = CatalogueFormatFilter.Synchrobooks
				},
				};

			_formatFilterDialogSubscription = DialogService
				.ShowCatalogueFiltersDialog(items, ViewModel.UnlimitedOnly)
				.Subscribe(OnCatalogueFiltersChanged);
		}

		private void OnCatalogueFiltersChanged(CatalogueFiltersDialogResult<AndroidDialogListItem<CatalogueFormatFilter>> result)
		{
			Log.Verbose(this, $"OnCatalogueFiltersChanged dialog result{result.DialogResult}");
			ViewModel.FormatSelectionInProgress = false;
			// On a non-positive result the icon is restored, and handling stops unless the
			// unlimited-only toggle changed, in which case that toggle is still applied. A
			// positive result stores the chosen filter.
			if (result.DialogResult != DialogResult.Positive)
			{
				UpdateFormatFilterIcon(ViewModel.FormatFilter, false);
				if (!result.UnlimitedOnlyChanged)
				{
					return;
				}
			}
			else
			{
				var formatFilterResult = result.FormatFilter;
				ViewModel.FormatFilter = formatFilterResult.ContentItem;
                UpdateFormatFilterIcon(formatFilterResult.ContentItem, false);
			}

			// UnlimitedOnly is nullable and must hold a value for every result that reaches here.
			ViewModel.UnlimitedOnly = result.UnlimitedOnly.Value;

            // Forces a reload only when unlimited-only changed; a format change alone leaves the
            // refetch decision to the grid.
            BindData(ViewModel.BooksType, null, result.UnlimitedOnlyChanged);
		}

		private void InitSwitchState(BooksType booksType)
		{
			// Audiobooks and any other type select position 0 on the switch without changing the
			// view model's BooksType.
			switch (booksType)
			{
				case BooksType.News:
					SwitchButtons.Initialize(0, false);
					break;
				case BooksType.Bestsellers:
					SwitchButtons.Initialize(1, false);
					break;
				default:
					SwitchButtons.Initialize(0, false);
					break;
			}
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// Undoes the subscriptions made in OnViewCreated, then hides the category list if it
			// is still open.
			_countryLocDisposable.Dispose();
			_unlimitedAccessChangeDisposable.Dispose();
			View.DisposeGraphicObjects();
			if (_isCategories) HideCatalogueList();
		}

		private void BackButtonClick()
		{
			// Clears the search and returns to the basic view with force, which also clears the
			// selected category.
			ViewModel.SearchText = string.Empty;
			SetBasicView(true);
		}

		private void ResetCategoryClick()
		{
			ViewModel.SelectedCategoryId = null;
			ViewModel.SearchText = string.Empty;
			SetBasicView(true);
		}

		private void HideCatalogueList()
		{
			// Does nothing unless the activity, the top bar and the main layout all exist.
			if (Activity == null) return;
			if (CatalogueTopBarFragment == null) return;
			if (CatalogueMainLayout == null) return;

			CatalogueTopBarFragment.OnCatalogueTopBarBackButtonSetVisibility(false);
			CategoryListFragment?.StartHideAnimation();
		}

		private void AudiobooksClick(object sender, EventArgs e)
		{
			ViewModel.BooksType = BooksType.Audiobooks;
			BindData(BooksType.Audiobooks);
		}

		private void BestsellersClick(object sender, EventArgs e)
		{
			// Each switch handler stores the type in the view model first, so later rebinds on
			// resume or access change use the same type.
			ViewModel.BooksType = BooksType.Bestsellers;
			BindData(BooksType.Bestsellers);
		}

		private void NewsClick(object sender, EventArgs e)
		{
			ViewModel.BooksType = BooksType.News;
			BindData(BooksType.News);
		}

		public void PerformCategoryClickItem(long id)
		{
			// The category is stored before the list hides, and SetCategoryView reads it from the
			// view model.
			ViewModel.SelectedCategoryId = id;
			ViewModel.ViewType = ViewType.Category;
			HideCatalogueList();
			SetCategoryView();
			_isCategories = false;
		}

		private void SetBasicView(bool force = false, CatalogueGridFragment fragment = null)
		{
			// Resets the mode and the category, shows the switch and hides the search and category
			// headers.
			ViewModel.ViewType = ViewType.Basic;
			ViewModel.SelectedCategoryId = default(long?);
			SwitchContainer.Visibility = ViewStates.Visible;
			SearchResultLayout.Visibility = ViewStates.Gone;
			CategoryName.Visibility = ViewStates.Gone;
			CategoryName.Text = string.Empty;
			CatalogueTopBarFragment.OnCatalogueTopBarBackButtonSetVisibility(false);
			CatalogueTopBarFragment.OnCatalogueTopBarSetSearchText(string.Empty);
			// If the grid reports a successful bind, the country change that forced it is no
			// longer pending.
			if (BindData(ViewModel.BooksType, null, force || _pendingReloadOnCountryChange, fragment))
			{
				_pendingReloadOnCountryChange = false;
			};
		}



		private void SetSearchView(bool force = false, CatalogueGridFragment fragment = null)
		{
			ViewModel.ViewType = ViewType.Search;
			ViewModel.SelectedCategoryId = default(long?);
			CategoryName.Visibility = ViewStates.Gone;
			SwitchContainer.Visibility = ViewStates.Gone;
			SearchResultLayout.Visibility = ViewStates.Visible;
			CategoryName.Text = string.Empty;
			// Shows the query in quotes. Back from this mode returns to the basic view.
			SearchText.Text = string.Format("\"{0}\"", ViewModel.SearchText);
			CatalogueTopBarFragment.OnCatalogueTopBarBackButtonSetVisibility(true);
			_backButtonAction = BackButtonClick;
			BindData(ViewModel.BooksType, null, force, fragment);
		}

		private void SetCategoryView(bool force = false, CatalogueGridFragment fragment = null)
		{
			this.UseApplicationContext<RalmetraApplication>((app) =>
			{
				// Looks up the selected category in the application's genre list. A null list, no
				// selection or no match all give null.
				var genre = app.Genres?.FirstOrDefault(g => ViewModel.SelectedCategoryId.HasValue && g.GenreId == ViewModel.SelectedCategoryId.Value);
				if (genre == null)
				{
					// With no matching genre, falls back to a forced basic view on the same grid.
					SetBasicView(true, fragment);
					return;
				}

				if (View == null) return;

				ViewModel.ViewType = ViewType.Category;
				ViewModel.SearchText = string.Empty;
				SwitchContainer.Visibility = ViewStates.Visible;
				SearchResultLayout.Visibility = ViewStates.Gone;

				// Passes the category explicitly, so BindData skips its own genre lookup.
				BindData(ViewModel.BooksType, new BookCategory { Id = genre.GenreId, Name = genre.GenreName }, force, fragment);
				CategoryName.Text = genre.GenreName;
				CategoryName.Visibility = ViewStates.Visible;
				CatalogueTopBarFragment.OnCatalogueTopBarBackButtonSetVisibility(true);
				_backButtonAction = ResetCategoryClick;
			});
		}

		public void AfterShowCategoriesList()
		{
			Log.Verbose(this, $"AfterShowCategoriesList");
			CatalogueTopBarFragment.OnCatalogueTopBarBackButtonSetVisibility(true);
			// While the list is open, back hides it.
			_backButtonAction = HideCatalogueList;
			_isCategories = true;
		}

		public void AfterHideCategoriesList()
		{
			Log.Verbose(this, $"AfterHideCategoriesList");
			CatalogueTopBarFragment.OnCatalogueTopBarCatalogueButtonSetVisiblity(true);
			// Returning to an active category view makes back go to BackButtonClick, whose
			// SetBasicView also clears the category.
			if (ViewModel.ViewType == ViewType.Category)
			{
				CatalogueTopBarFragment.OnCatalogueTopBarBackButtonSetVisibility(true);
				_backButtonAction = BackButtonClick;
			}
			_isCategories = false;
		}

		private void AnimationShowEnd(object sender, global::Android.Views.Animations.Animation.AnimationEndEventArgs e)
		{
		}

		private void AnimationHideEnd(object sender, global::Android.Views.Animations.Animation.AnimationEndEventArgs e)
		{
		}

		/// <summary>
		/// Returns true when a pending back action ran, and false so the caller can handle back
		/// itself.
		/// </summary>
		public bool BackClick()
		{
			if (_backButtonAction != null)
			{
				_backButtonAction();
				_backButtonAction = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The caller must ensure a grid exists, passed in or found by tag. A category wins over
		/// search text, and search text wins over an unfiltered list. Example: News with category 7
		/// selected and found calls grid.BindData(SortType.Date, filter, unlimited, null, 7, force,
		/// Any). Any type other than the three shown returns false without binding.
		/// </summary>
		private bool BindData(BooksType type, BookCategory model = null, bool force = false, CatalogueGridFragment gridFragment = null)
		{
			var grid = gridFragment ?? Grid;

			// Looks up the category only when none was passed and one is selected. If it is not
			// found, model stays null and the search or plain branch is used.
			if (model == null && this.ViewModel.SelectedCategoryId != null)
			{
				this.UseApplicationContext<RalmetraApplication>((app) =>
				{
					var genre = app.Genres?.Where(g => g.GenreId == this.ViewModel.SelectedCategoryId.Value).FirstOrDefault();

					if (genre != null)
						model = new BookCategory { Id = genre.GenreId, Name = genre.GenreName };
				});
			}

			switch (type)
			{
				case BooksType.Bestsellers:
					if (model != null)
						return grid.BindData(SortType.Popularity, ViewModel.FormatFilter, ViewModel.UnlimitedOnly, null, model.Id, force, AudioContentFilter.Any);

					if (!string.IsNullOrEmpty(ViewModel.SearchText))
						return grid.BindData(SortType.Popularity, ViewModel.FormatFilter, ViewModel.UnlimitedOnly,
							ViewModel.SearchText, null, force, AudioContentFilter.Any);
					return grid.BindData(SortType.Popularity, ViewModel.FormatFilter, ViewModel.UnlimitedOnly, null, null, force, AudioContentFilter.Any);
				case BooksType.News:
					if (model != null)
						return grid.BindData(SortType.Date, ViewModel.FormatFilter, ViewModel.UnlimitedOnly, null, model.Id, force, AudioContentFilter.Any);

					if (!string.IsNullOrEmpty(ViewModel.SearchText))
						return grid.BindData(SortType.Date, ViewModel.FormatFilter, ViewModel.UnlimitedOnly,
							ViewModel.SearchText, null, force, AudioContentFilter.Any);
					return grid.BindData(SortType.Date, ViewModel.FormatFilter, ViewModel.UnlimitedOnly, null, null, force, AudioContentFilter.Any);
				// Audiobooks sort by popularity like Bestsellers, but restrict audio content with
				// TtsOrLector.
				case BooksType.Audiobooks:
					if (model != null)
						return grid.BindData(SortType.Popularity, ViewModel.FormatFilter, ViewModel.UnlimitedOnly, null, model.Id, force, AudioContentFilter.TtsOrLector);

					if (!string.IsNullOrEmpty(ViewModel.SearchText))
						return grid.BindData(SortType.Popularity, ViewModel.FormatFilter, ViewModel.UnlimitedOnly,
							ViewModel.SearchText, null, force, AudioContentFilter.TtsOrLector);
					return grid.BindData(SortType.Popularity, ViewModel.FormatFilter, ViewModel.UnlimitedOnly, null, null, force, AudioContentFilter.TtsOrLector);
				default:
					return false;
			}
		}

		public override void OnResume()
		{
			base.OnResume();

			var forceUpdate = false;

			// The first resume only records the access and the brand. Later resumes force a rebind
			// if either changed while paused.
			if (!_unlimitedAccess.HasValue)
			{
				_unlimitedAccess = Config.Instance.GetUnlimitedAccess();
				_userBrand = Config.Instance.UserBrand;
			}
			else
			{
				UnlimitedAccess unlimitedAccess = Config.Instance.GetUnlimitedAccess();
				forceUpdate = unlimitedAccess != _unlimitedAccess.Value || _userBrand != Config.Instance.UserBrand;
				_unlimitedAccess = unlimitedAccess;
				_userBrand = Config.Instance.UserBrand;
			}

			if (forceUpdate)
			{
				BindData(ViewModel.BooksType, force: true);
			}

			// The switch captions and the search caption are set again on each resume, so they
			// follow a language change.
			InitSwitchState(ViewModel.BooksType);
			((TextView)SwitchButtons.Buttons[0].Button.ImageButton).Text = StringResources.SwitchButtonNews;
			((TextView)SwitchButtons.Buttons[1].Button.ImageButton).Text = StringResources.SwitchButtonBestsellers;
			SearchPhraseCaption.Text = StringResources.CatalogueSearchPhrase + " ";

			// On a tablet, a filter selection left open is shown again.
			if (_isTablet && ViewModel != null && ViewModel.FormatSelectionInProgress)
			{
				ShowFormatFilterDialog();
			}
		}

		private void ResetSearch()
		{
			BackButtonClick();
		}

		public void ScrollUp()
		{
			// While the category list is shown, scrolling goes to it instead of the grid.
			if (_isCategories)
			{
				CategoryListFragment?.ScrollUp();
				return;
			}
			if (Grid != null)
			{
				(Activity as BaseActivity).HideSoftKeyboard(SwitchButtons);
				Grid.ScrollUp();
			}
		}

		public void ScrollDown()
		{
			if (_isCategories)
			{
				CategoryListFragment?.ScrollDown();
				return;
			}
			if (Grid != null)
			{
				(Activity as BaseActivity).HideSoftKeyboard(SwitchButtons);
				Grid.ScrollDown();
			}
		}
		#endregion

		#region CatalogueGridFragment.ICatalogueGridAttachDetachHandler 

		public void OnCatalogueGridAttach(CatalogueGridFragment fragment)
		{
			_isCatalogueGridAttached = true;
			_catalogueGridFragment = fragment;
			// Runs InitView only when OnActivityCreated found the grid still detached.
			if (_initViewOnGridAttach)
			{
				InitView(fragment);
			}
		}

		private void InitView(CatalogueGridFragment fragment, bool force = false)
		{
			// The mode comes from the view model, and force is set when the grid was newly created
			// or the caller forces it. The non-short-circuit | gives the same result as || here.
			switch (ViewModel.ViewType)
			{
				case ViewType.Search:
					SetSearchView(!alreadyOpened | force, fragment);
					break;
				case ViewType.Category:
					SetCategoryView(!alreadyOpened | force, fragment);
					break;
				default:
					SetBasicView(!alreadyOpened | force, fragment);
					break;
			}
		}

		public void OnCatalogueGridDetach()
		{
			// After detach, _catalogueGridFragment is null and ReloadOnCountryChange only marks
			// its reload as pending.
			_isCatalogueGridAttached = false;
			_catalogueGridFragment = null;
		}

		#endregion

		#region CatalogueTopBar.ICatalogueTopBarHandler 

		public void OnCatalogueTopBarCategoriesButtonClick()
		{
			Log.Verbose(this, $"OnCatalogueTopBarCategoriesButtonClick");
			var dialog = new CategoryChoiceDialogFragment();
			// Shown through the activity's fragment manager.
			dialog.Show(Activity.SupportFragmentManager, "CategoryChoiceDialogFragment");
		}

		public void OnCatalogueTopBarSearchRequest(string query)
		{
			// Queries that are empty after trimming get a warning toast. Otherwise the untrimmed
			// query is stored, an analytics event is sent, and the search view is forced.
			if (query.Trim().Length > 0)
			{
				ViewModel.ViewType = ViewType.Search;
				ViewModel.SearchText = query;
				ViewModel.SelectedCategoryId = null;
				this.UseApplicationContext<RalmetraApplication>((app) =>
				{
					app.GASendEvent("Catalogue", "Search", query);
				});
				SetSearchView(true);
			}
			else
				DialogService.ShowToast(StringResources.SearchQueryEmptyWarning);
		}

		public void OnCatalogueTopBarBackButtonClick()
		{
			Log.Verbose(this, $"OnCatalogueTopBarBackButtonClick");
			// Same one-shot behaviour as BackClick, without reporting whether anything ran.
			if (_backButtonAction != null)
			{
				_backButtonAction();
				_backButtonAction = null;
			}
		}

		#endregion

		/// <summary>
		/// Calls UpdateFormatFilterIcon with toggled true on a press, with false when the finger
		/// moves outside the view's bounds, and on release, cancel or outside touch with the
		/// selection-in-progress flag. It returns false so the touch is not consumed and the click
		/// handler still fires.
		/// </summary>
		private class FormatFilterOnTouchListener : Java.Lang.Object, View.IOnTouchListener
		{
			private readonly CatalogueFragment _fragment;
			private Rect _rect;

			public FormatFilterOnTouchListener(CatalogueFragment fragment)
			{
				_fragment = fragment;
			}

			public bool OnTouch(View v, MotionEvent e)
			{
				if (e.Action == MotionEventActions.Down)
				{
					_fragment.UpdateFormatFilterIcon(_fragment.ViewModel.FormatFilter, true);
					// Records the bounds in parent coordinates. The move check adds v.Left and
					// v.Top to convert the event's view-local coordinates to the same space.
					_rect = new Rect(v.Left, v.Top, v.Right, v.Bottom);
				}

				if (e.Action == MotionEventActions.Move && !_rect.Contains(v.Left + (int)e.GetX(), v.Top + (int)e.GetY()))
				{
					_fragment.UpdateFormatFilterIcon(_fragment.ViewModel.FormatFilter, false);
				}

				if (e.Action == MotionEventActions.Outside || e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
				{
					_fragment.UpdateFormatFilterIcon(_fragment.ViewModel.FormatFilter, _fragment.ViewModel.FormatSelectionInProgress);
				}

				return false;
			}
		}
	}
}
