using System;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;

namespace Ralmetra.SignIn;

/// <summary>
/// The sign-in screen: the login form, the registration form and the operator choice, one shown at
/// a time as the view model's CurrentIndex says (0, 1, 2). The shown form is told it appears.
/// </summary>
public class AppLoginView : ContentPage, IDisposable
{
    private readonly IAppLoginViewModel _viewModel;
    private readonly View[] _screens;
    private readonly IParallaxScreen[] _screenModels;
    private int _shownIndex = -1;

    public AppLoginView(IAppLoginViewModel viewModel)
    {
        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        BindingContext = viewModel;
        NavigationPage.SetHasNavigationBar(this, false);

        _screens = new View[]
        {
            new LoginView { BindingContext = viewModel.LoginViewModel },
            new RegisterView { BindingContext = viewModel.RegisterViewModel },
            new OperatorChooseView { BindingContext = viewModel.OperatorChooseViewModel }
        };
        _screenModels = new IParallaxScreen[] { viewModel.LoginViewModel, viewModel.RegisterViewModel, viewModel.OperatorChooseViewModel };

        var screens = new Grid();
        foreach (var screen in _screens)
        {
            screens.Add(screen);
        }

        Content = screens;
        ShowScreen();
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    protected override bool OnBackButtonPressed()
    {
        _viewModel.GoBackCommand.Execute(null);
        return true;
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IAppLoginViewModel.CurrentIndex))
        {
            ShowScreen();
        }
    }

    private void ShowScreen()
    {
        var shown = _viewModel.CurrentIndex;
        if (shown == _shownIndex)
        {
            return;
        }

        if (_shownIndex >= 0)
        {
            _screenModels[_shownIndex].OnDisappear();
        }

        for (var index = 0; index < _screens.Length; index++)
        {
            _screens[index].IsVisible = index == shown;
        }

        _shownIndex = shown;
        _screenModels[shown].OnAppear();
    }

    public void Dispose()
    {
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        foreach (var screen in _screens)
        {
            (screen as IDisposable)?.Dispose();
        }
    }
}
