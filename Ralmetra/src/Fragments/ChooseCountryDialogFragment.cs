using System;
using System.Linq;
using Android.App;
using Android.Content;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Lists the available countries by their localized names; a tapped country gives Positive with it (the
	/// choice goes through ChangeCountryViewModel's command), Cancel gives Negative with Unknown.
	/// </summary>
	public class ChooseCountryDialogFragment : ResultDialogFragment<ChooseCountryDialogResult>
	{
		private readonly ChangeCountryViewModel _viewModel = new ChangeCountryViewModel();
		private IDisposable _chooseCountrySubscription;

		public static ChooseCountryDialogFragment NewInstance() => new ChooseCountryDialogFragment();

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
		{
			_chooseCountrySubscription = _viewModel.ChooseCountryStream.Subscribe(country =>
				SetResult(new ChooseCountryDialogResult(DialogResult.Positive, country.LocalizedName(), country)));

			return Buttons(builder.SetTitle(StringResources.SettingsCountryHeader)
				.SetItems(_viewModel.AvailableCountries.Select(item => item.Name).ToArray(), this), null, StringResources.Cancel);
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			if (which >= 0)
			{
				_viewModel.SelectedCountry = _viewModel.AvailableCountries[which].Country;
				_viewModel.ChangeCountryCommand.Execute(null);
			}
			else
			{
				SetResult(new ChooseCountryDialogResult(ButtonResult(which), null, Country.Unknown));
			}

			_chooseCountrySubscription?.Dispose();
		}
	}
}
