using System.ComponentModel;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;

namespace Ralmetra.Dialogs;

/// <summary>
/// A dialog's popup page: its content is the template that the page's "DialogTemplateSelector"
/// resource picks for its binding context (the dialog's view model), picked again when the binding
/// context changes or is given its model (a dialog's model comes with the navigation, after the
/// page got its view model).
/// </summary>
public class DialogPage : RalmetraPopupPage
{
    public const string TemplateSelectorKey = "DialogTemplateSelector";

    private INotifyPropertyChanged _viewModel;

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        _viewModel = BindingContext as INotifyPropertyChanged;
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        ShowTemplate();
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MessageViewModel.Model))
        {
            ShowTemplate();
        }
    }

    private void ShowTemplate()
    {
        if (BindingContext != null && Resources.TryGetValue(TemplateSelectorKey, out var value) && value is DataTemplateSelector selector)
        {
            Content = (View)selector.SelectTemplate(BindingContext, this).CreateContent();
        }
    }
}
