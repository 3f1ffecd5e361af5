/*
 * Code-behind for the rate-app dialog that binds the given view model and sends the back button to
 * its cancel command.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Pages;
using Optional;

namespace Ralmetra.Dialogs.RateApp
{
    [SuppressMessage("ReSharper", "Xaml.RedundantNamespaceAlias")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RateAppDialogView
    {
        /// <summary>
        /// The as-cast gives null for any other binding context, which SomeNotNull turns into None
        /// so nothing runs.
        /// </summary>
        private Option<RateAppDialogViewModel> ViewModel => (BindingContext as RateAppDialogViewModel).SomeNotNull();

        public RateAppDialogView(RateAppDialogViewModel rateAppDialogViewModel)
        {
            InitializeComponent();
            BindingContext = rateAppDialogViewModel;
        }

        protected override bool OnBackButtonPressed()
        {

            Option<RateAppDialogViewModel> viewModel = ViewModel;
            viewModel
                .MatchSome(vm =>
                {
                    vm.Model.CancelCommand.Execute(null);
                });

            // Returning true marks the back press as handled, so default back handling does not
            // run.
            return true;
        }
    }
}
