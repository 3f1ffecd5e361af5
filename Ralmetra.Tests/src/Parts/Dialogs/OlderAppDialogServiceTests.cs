using Android.Content;
using AndroidX.Fragment.App;
using Ralmetra.Activities;
using Ralmetra.Activities.Interfaces;
using Ralmetra.AudioServices;
using Ralmetra.Fragments;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using AlertDialog = Android.App.AlertDialog;
using Button = Android.Widget.Button;
using CheckBox = Android.Widget.CheckBox;
using LinearLayout = Android.Widget.LinearLayout;

namespace Ralmetra.Tests.Parts.Dialogs;

/// <summary>
/// The older app's dialog service shows its dialog fragments on the current activity; their buttons give
/// the results its callers wait for.
/// </summary>
public class OlderAppDialogServiceTests
{
    private sealed class ShownActivity : FragmentActivity, IRalmetraActivity
    {
        public global::Android.App.Activity Activity => this;

        public Context Context => this;

        public bool IsVisible => true;

        public RalmetraApplication RalmetraApplication => null;
    }

    private ShownActivity _activity;

    [SetUp]
    public void SetUp() => BaseActivity.CurrentActivity = _activity = new ShownActivity();

    [TearDown]
    public void TearDown() => BaseActivity.CurrentActivity = null;

    private T Shown<T>() where T : global::Android.Support.V4.App.DialogFragment =>
        (T)_activity.SupportFragmentManager.FindFragmentByTag(typeof(T).Name.Split('`')[0]);

    [Test]
    public void AdultOnlyDialog_ShownOnce_YesGivesPositiveWithTheChoiceAndTheItem()
    {
        var service = new RalmetraDialogService();
        var results = new List<AdultOnlyDialogResult>();
        service.ShowAdultOnlyDialog(7).Subscribe(results.Add);
        service.ShowAdultOnlyDialog(8).Subscribe(results.Add);

        var fragment = Shown<AdultOnlyDialogFragment>();
        var dialog = (AlertDialog)fragment.Dialog;
        dialog.View.FindViewById<CheckBox>(Resource.Id.dont_ask_again).Checked = true;
        dialog.Click(-1);

        Assert.That(results.Select(r => (r.DialogResult, r.DoNotAskAgain, r.ItemId)),
            Is.EqualTo(new[] { (DialogResult.Positive, true, 7L), (DialogResult.Positive, true, 7L) }));
    }

    [Test]
    public void CatalogueFilters_CancelledAfterTheUnlimitedBoxChanged_GivesNoFilterButTheChange()
    {
        var service = new RalmetraDialogService();
        var filters = new[] { new DialogListItem { Index = 0, Content = "Ebooks" }, new DialogListItem { Index = 1, Content = "Audiobooks" } };
        CatalogueFiltersDialogResult<DialogListItem> cancelled = null, picked = null;

        service.ShowCatalogueFiltersDialog(filters, false).Subscribe(r => cancelled = r);
        var dialog = (AlertDialog)Shown<CatalogueFiltersDialogFragment<DialogListItem>>().Dialog;
        dialog.View.FindViewById<CheckBox>(Resource.Id.UnlimitedOnlyCheckBox).Checked = true;
        dialog.Click(-2);
        service.ShowCatalogueFiltersDialog(filters, true).Subscribe(r => picked = r);
        ((AlertDialog)Shown<CatalogueFiltersDialogFragment<DialogListItem>>().Dialog).Click(1);

        Assert.That((cancelled.DialogResult, cancelled.FormatFilter, cancelled.UnlimitedOnly, cancelled.UnlimitedOnlyChanged),
            Is.EqualTo((DialogResult.Negative, (DialogListItem)null, (bool?)true, true)));
        Assert.That((picked.DialogResult, picked.FormatFilter, picked.UnlimitedOnlyChanged),
            Is.EqualTo((DialogResult.Positive, filters[1], false)));
    }

    [Test]
    public void ButtonsDescriptions_TappingTheSecondOption_GivesItsIndexAndTheBox_CancelGivesCancelled()
    {
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        IoCContainer.Instance.RegisterConstant(Mock.Of<ILogService>());
        IoCContainer.Instance.RegisterConstant<IAndroidDialogViewProvider>(new AndroidDialogViewProvider(_activity));
        var service = new RalmetraDialogService();
        var options = new[] { new ButtonOptionItem("Remove", "From the shelf"), new ButtonOptionItem("Move", "To a collection") };
        var results = new List<ButtonsDescriptionsDialogResult>();

        service.ShowButtonsDescriptionsDialog(options, "Cancel", "Do not ask again").Subscribe(results.Add);
        var view = ((AlertDialog)Shown<CustomDialogWithResult<ButtonsDescriptionsDialogResult>>().Dialog).View;
        view.FindViewById<CheckBox>(Resource.Id.CheckBox).Checked = true;
        ((LinearLayout)view.FindViewById(Resource.Id.Items)).GetChildAt(1).FindViewById<Button>(Resource.Id.Button).PerformClick();
        service.ShowButtonsDescriptionsDialog(options, "Cancel").Subscribe(results.Add);
        ((AlertDialog)Shown<CustomDialogWithResult<ButtonsDescriptionsDialogResult>>().Dialog).Click(-2);

        Assert.That(results.Select(r => (r.Cancelled, r.SelectedIndex, r.IsCheckBoxChecked)),
            Is.EqualTo(new[] { (false, 1, true), (true, -1, false) }));
    }
}
