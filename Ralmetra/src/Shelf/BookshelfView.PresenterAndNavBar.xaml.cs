/*
 * Part of the bookshelf view that holds its collaborators and exposes two UI pieces to onboarding
 * code: the presenter's annotations filter popup and the page's bottom navigation bar, which is
 * found by name on the enclosing page and cached after the first successful lookup.
 */
using System;
using System.Reactive.Linq;
using JetBrains.Annotations;
using Ralmetra.APP.Core.Strings;
using Ralmetra.Core.Epub.Analytics.Client;
using Ralmetra.CoreUI.Controls;
using Ralmetra.Mobile.Domain.Entities;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.Domain.Repository;
using Ralmetra.Mobile.Domain.Services;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.OnBoarding;
using Ralmetra.Mobile.Platform.Interfaces;
using Ralmetra.Mobile.Platform.Services;
using Ralmetra.Mobile.UI.CustomControls.AnnotationsFilter;
using Ralmetra.Mobile.UI.Extensions;
using Ralmetra.Mobile.UI.Tutorials;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Optional;
using Shelf.Platform.Presenters;
using Prism.Navigation;

namespace Ralmetra.Shelf
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookshelfView : ContentView, IBookshelfOnBoardingTarget, IDisposable
    {
        private IShelfPresenter _presenter;

        private Grid _grid;
        private IOnBoardingService _onBoardingService;
        private readonly IHttpLogoController _httpLogoController;
        private readonly IBooksDataStorage _booksDataStorage;
        private BottomNavBar _bottomNavBar;

        #region Getters

        /// <summary>
        /// Read through the presenter on every access, so it returns whichever popup the presenter
        /// holds at that moment.
        /// </summary>
        public AnnotationsFilterPopup AnnotationsFilterPopup => _presenter.AnnotationsFilterPopup;

        public BottomNavBar BottomNavBar
        {
            get
            {
                // A null result, such as before the view is attached to a page, is not cached, so
                // the next access searches again.
                return _bottomNavBar ?? (_bottomNavBar = this.GetParentPage()?.FindByName<BottomNavBar>("BottomNavBarContainer"));
            }
        }
        #endregion
    }
}
