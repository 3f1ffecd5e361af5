/*
 * Popup page bound to an input collection view model that focuses the name entry after its opening
 * animation and routes the back button to the model's cancel command.
 */
using Mopups.Pages;
using Optional;

namespace Ralmetra.Dialogs;

public partial class InputCollectionDialogView : PopupPage
{
	/// <summary>
	/// Yields none when the binding context isn't this view model type, so a back press then
	/// cancels nothing.
	/// </summary>
	private Option<InputCollectionDialogViewModel> ViewModel
		=> (BindingContext as InputCollectionDialogViewModel).SomeNotNull();

	public InputCollectionDialogView(InputCollectionDialogViewModel inputCollectionDialogViewModel)
	{
		InitializeComponent();
		BindingContext = inputCollectionDialogViewModel;
	}

	protected override void OnAppearingAnimationEnd()
	{
		CollectionNameEntry.Focus();
		base.OnAppearingAnimationEnd();
	}

	protected override bool OnBackButtonPressed()
	{
		Effects.Clear();
		ViewModel.MatchSome(vm => vm.Model.CancelCommand.Execute(null));
		// Returning true marks the back press as handled, so default back navigation doesn't run.
		return true;
	}
}
