using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.Localization;
using CheckBox = global::Android.Widget.CheckBox;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Lists the format filters over an "unlimited only" box: a tapped filter gives Positive with it, Cancel
	/// gives Negative without one; both carry the box's state and whether it was changed.
	/// </summary>
	public class CatalogueFiltersDialogFragment<T> : ResultDialogFragment<CatalogueFiltersDialogResult<T>> where T : DialogListItem
	{
		private List<T> _formatFilters;
		private bool _unlimitedOnly;
		private CheckBox _unlimitedOnlyCheckBox;

		public static CatalogueFiltersDialogFragment<T> NewInstance(IEnumerable<T> formatFilters, bool unlimitedOnly) =>
			new CatalogueFiltersDialogFragment<T> { _formatFilters = formatFilters.ToList(), _unlimitedOnly = unlimitedOnly };

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.Layout_CatalogueFiltersDialog, null);
			_unlimitedOnlyCheckBox = view.FindViewById<CheckBox>(Resource.Id.UnlimitedOnlyCheckBox);
			_unlimitedOnlyCheckBox.Text = StringResources.UnlimitedOnly;
			_unlimitedOnlyCheckBox.Checked = _unlimitedOnly;

			return Buttons(builder.SetTitle(StringResources.OnBoarding_Filters).SetView(view)
				.SetItems(_formatFilters.Select(filter => filter.Content).ToArray(), this), null, StringResources.Cancel);
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			var unlimitedOnly = _unlimitedOnlyCheckBox.Checked;
			SetResult(new CatalogueFiltersDialogResult<T>(which >= 0 ? DialogResult.Positive : ButtonResult(which),
				which >= 0 ? _formatFilters[which] : null, unlimitedOnly, unlimitedOnly != _unlimitedOnly));
		}
	}
}
