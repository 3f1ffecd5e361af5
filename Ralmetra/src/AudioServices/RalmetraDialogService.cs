/*
 * Shows the app's Android dialogs on whatever activity BaseActivity.CurrentActivity reports and
 * returns each dialog's outcome as an observable. Message, paged and custom dialogs get their
 * views from a dialog view provider resolved from the IoC container, and the inherited
 * DialogService helpers display them. Fragment-based dialogs all follow one pattern: look up a
 * fragment by a tag equal to its type name, create and show one only when none exists and the
 * activity is visible and not finishing, and otherwise reuse the existing fragment's result
 * stream. With no activity, or a hidden or finishing one, these methods return an empty observable
 * that completes without a value, or they return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Java.Lang;
using Ralmetra.Activities;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Fragments;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;

namespace Ralmetra.AudioServices
{
    /// <summary>
    /// Adds the app's own dialogs to the shared DialogService and implements IAndroidDialogService;
    /// it holds no state besides the lazily resolved view provider.
    /// </summary>
    public class RalmetraDialogService : DialogService, IAndroidDialogService
    {
        /// <summary>
        /// Lazy runs the factory on the first read of Value, so the container is queried when the
        /// first provider-backed dialog is shown, not when this service is constructed; later reads
        /// reuse the same instance.
        /// </summary>
        private readonly Lazy<IAndroidDialogViewProvider> _dialogViewProvider =
            new Lazy<IAndroidDialogViewProvider>(
                () => IoCContainer.Instance.Resolve<IAndroidDialogViewProvider>());

        private IAndroidDialogViewProvider DialogViewProvider => _dialogViewProvider.Value;

        /// <summary>
        /// Gives the base class the same static current activity that the fragment-based methods
        /// below read, so both kinds of dialog target one activity.
        /// </summary>
        protected override IBaseActivity CurrentActivity => BaseActivity.CurrentActivity;

        public IObservable<Mobile.Dialogs.DialogResult> ShowWelcomeDialog()
        {
            // Without an activity or its application object, the method reports Positive at once
            // so that callers chained on the result continue as if the welcome was acknowledged.
            if (BaseActivity.CurrentActivity?.RalmetraApplication == null)
            {
                return Observable.Return(Mobile.Dialogs.DialogResult.Positive);
            }

            // Materialises the provider's sequence once so that Any, Count and indexing below all
            // see the same views without enumerating it again.
            var dialogs = DialogViewProvider.WelcomeDialogForCurrentAppVersion.ToList();

            if (!dialogs.Any())
            {
                // An empty list also counts as Positive, so callers cannot tell "nothing to show"
                // from "user pressed OK".
                return Observable.Return(Mobile.Dialogs.DialogResult.Positive);
            }

            // One view gives a plain message dialog; with, for example, three views the paged
            // dialog is used so the user pages through all three before the single OK result.
            if (dialogs.Count == 1)
            {
                return ShowMessageDialog(() => dialogs[0], StringResources.Ok);
            }

            return ShowPagedDialog(() => dialogs, StringResources.Ok);
        }

        /// <summary>
        /// The view is built inside the lambda, so the provider is only asked for it when the base
        /// helper invokes the factory.
        /// </summary>
        public IObservable<Mobile.Dialogs.DialogResult> ShowAudiobooksHowToDialog()
        {
            return ShowMessageDialog(() => DialogViewProvider.AudiobooksHowToDialogView(), StringResources.Ok);
        }

        public IObservable<Mobile.Dialogs.DialogResult> ShowPermissionsDialog(bool includeStoragePermission,
            bool includePhoneStatePermission, bool includeLocationPermission)
        {
            // The three flags pass unchanged to the provider, which decides which permission
            // explanations appear in the view.
            return ShowMessageDialog(
                () => DialogViewProvider.PermissionsDialogView(includeStoragePermission, includePhoneStatePermission, includeLocationPermission),
                StringResources.Ok);
        }

        public IObservable<PositionChooseDialogResult> ShowPositionChooseDialog(string content,
            IEnumerable<PositionChooseDialogItem> items)
        {
            return ShowCustomDialog(() => DialogViewProvider.PositionChooseDialogView(content, items));
        }

        /// <summary>
        /// Hides through the base HideDialog using the fixed tag "CustomDialogWithResult" rather
        /// than a tag specific to the position chooser.
        /// </summary>
        public void HidePositionChooseDialog()
        {
            HideDialog("CustomDialogWithResult");
        }

        public IObservable<ButtonsDescriptionsDialogResult> ShowButtonsDescriptionsDialog(
            IEnumerable<ButtonOptionItem> items, string cancelText, string checkBoxText = null)
        {
            // cancelText goes to the base helper, while checkBoxText, null by default, goes only
            // to the view provider.
            return ShowCustomDialog(() => DialogViewProvider.ButtonsDescriptionDialogView(items, checkBoxText),
                cancelText);
        }

        public IObservable<TutorialDialogResult> ShowTutorialDialog()
        {
            return ShowCustomDialog(() => DialogViewProvider.CollectionsTutorialDialogView());
        }

        public IObservable<UserRatingDialogResult> ShowUserRatingDialog(string imageUrl, int previousUserRating = 0)
        {
            // previousUserRating defaults to 0 and is passed through with the image URL when the
            // view is built.
            return ShowCustomDialog(() => DialogViewProvider.UserRatingDialogView(imageUrl, previousUserRating));
        }

        public IObservable<TutorialDialogResult> ShowUserRatingTutorialDialog()
        {
            return ShowCustomDialog(() => DialogViewProvider.UserRatingTutorialDialogView());
        }

        /// <summary>
        /// Shows the filters dialog as a support fragment, or reuses one that is already attached,
        /// and returns its typed result stream.
        /// </summary>
        public IObservable<CatalogueFiltersDialogResult<T>> ShowCatalogueFiltersDialog<T>(
            IEnumerable<T> formatFilters, bool unlimitedOnly)
            where T : DialogListItem
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return Observable.Empty<CatalogueFiltersDialogResult<T>>();

            // nameof drops type arguments, so the tag is "CatalogueFiltersDialogFragment" for
            // every T; if the tagged fragment was built for another T the cast yields null and a
            // new fragment is shown.
            var fragment = activity.SupportFragmentManager.FindFragmentByTag(nameof(CatalogueFiltersDialogFragment<T>)) as
                CatalogueFiltersDialogFragment<T>;
            if (fragment == null)
            {
                // Showing is guarded so that no fragment is added to an activity that is hidden or
                // finishing; in that case the caller gets an empty stream.
                if (activity.IsVisible && !activity.IsFinishing)
                {
                    fragment = CatalogueFiltersDialogFragment<T>.NewInstance(formatFilters, unlimitedOnly);
                    fragment.Show(activity.SupportFragmentManager, nameof(CatalogueFiltersDialogFragment<T>));
                    // The caller subscribes directly to the new fragment's stream, so results
                    // arrive from the fragment itself.
                    return fragment.ResultStream;
                }

                return Observable.Empty<CatalogueFiltersDialogResult<T>>();
            }

            // An existing fragment is reused as is, so formatFilters and unlimitedOnly from this
            // call are ignored and the fragment keeps the values it was created with.
            if (activity.IsVisible && !activity.IsFinishing)
            {
                return fragment.ResultStream;
            }

            return Observable.Empty<CatalogueFiltersDialogResult<T>>();
        }

        /// <summary>
        /// Same lookup-or-create pattern; when a retail buy fragment already exists, this call's
        /// detailedItem and accountInfo are not applied to it.
        /// </summary>
        public IObservable<RetailBuyDialogResult> ShowRetailBuyDialog(
            DetailedItemNewResponse detailedItem, AccountInfoNewResponse accountInfo)
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return Observable.Empty<RetailBuyDialogResult>();

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(RetailBuyDialogFragment)) as RetailBuyDialogFragment;
            if (fragment == null)
            {
                if (activity.IsVisible && !activity.IsFinishing)
                {
                    fragment = RetailBuyDialogFragment.NewInstance(detailedItem, accountInfo);
                    fragment.Show(activity.SupportFragmentManager, nameof(RetailBuyDialogFragment));
                    return fragment.ResultStream;
                }

                return Observable.Empty<RetailBuyDialogResult>();
            }

            if (activity.IsVisible && !activity.IsFinishing)
            {
                return fragment.ResultStream;
            }

            return Observable.Empty<RetailBuyDialogResult>();
        }

        /// <summary>
        /// Dismisses the tagged retail buy fragment; unlike the show methods, only visibility is
        /// checked, not IsFinishing, and a hidden activity leaves the fragment in place.
        /// </summary>
        public void HideRetailBuyDialog()
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return;

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(RetailBuyDialogFragment)) as RetailBuyDialogFragment;
            if (fragment != null && activity.IsVisible)
            {
                fragment.Dismiss();
            }
        }

        /// <summary>
        /// When an adult-only fragment is already attached, its stream is returned even if it was
        /// created for a different itemId.
        /// </summary>
        public IObservable<AdultOnlyDialogResult> ShowAdultOnlyDialog(long itemId)
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return Observable.Empty<AdultOnlyDialogResult>();

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(AdultOnlyDialogFragment)) as
                    AdultOnlyDialogFragment;
            if (fragment == null)
            {
                if (activity.IsVisible && !activity.IsFinishing)
                {
                    fragment = AdultOnlyDialogFragment.NewInstance(itemId);
                    fragment.Show(activity.SupportFragmentManager, nameof(AdultOnlyDialogFragment));
                    return fragment.ResultStream;
                }

                return Observable.Empty<AdultOnlyDialogResult>();
            }

            if (activity.IsVisible && !activity.IsFinishing)
            {
                return fragment.ResultStream;
            }

            return Observable.Empty<AdultOnlyDialogResult>();
        }

        /// <summary>
        /// Returns no result; if a rate-app fragment is already tagged, or the activity is hidden
        /// or finishing, the call has no effect.
        /// </summary>
        public void ShowRateAppDialog()
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return;

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(RateAppDialogFragment)) as
                    RateAppDialogFragment;
            if (fragment == null && activity.IsVisible && !activity.IsFinishing)
            {
                // The new fragment is not kept; later calls find it again only through its tag in
                // the fragment manager.
                RateAppDialogFragment.NewInstance().Show(activity.SupportFragmentManager, nameof(RateAppDialogFragment));
            }
        }

        /// <summary>
        /// Works like ShowRateAppDialog: nothing is shown when a fragment with this tag exists or
        /// the activity cannot show one.
        /// </summary>
        public void ShowPasswordPromptDialog()
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return;

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(PasswordPromptDialogFragment)) as
                    PasswordPromptDialogFragment;
            if (fragment == null && activity.IsVisible && !activity.IsFinishing)
            {
                PasswordPromptDialogFragment.NewInstance().Show(activity.SupportFragmentManager,
                    nameof(PasswordPromptDialogFragment));
            }
        }

        /// <summary>
        /// The content string only reaches a newly created fragment; a reused fragment keeps the
        /// text it was created with.
        /// </summary>
        public IObservable<PhoneNumberPromptDialogResult> ShowPhoneNumberPromptDialog(string content)
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return Observable.Empty<PhoneNumberPromptDialogResult>();

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(PhoneNumberPromptDialogFragment)) as
                    PhoneNumberPromptDialogFragment;
            if (fragment == null)
            {
                if (activity.IsVisible && !activity.IsFinishing)
                {
                    fragment = PhoneNumberPromptDialogFragment.NewInstance(content);
                    fragment.Show(activity.SupportFragmentManager, nameof(PhoneNumberPromptDialogFragment));
                    return fragment.ResultStream;
                }

                return Observable.Empty<PhoneNumberPromptDialogResult>();
            }

            if (activity.IsVisible && !activity.IsFinishing)
            {
                return fragment.ResultStream;
            }

            return Observable.Empty<PhoneNumberPromptDialogResult>();
        }

        /// <summary>
        /// Takes no arguments, so reusing an existing fragment and creating a new one differ only
        /// in whether Show is called.
        /// </summary>
        public IObservable<ChooseCountryDialogResult> ShowChooseCountryDialog()
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return Observable.Empty<ChooseCountryDialogResult>();

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(ChooseCountryDialogFragment)) as
                    ChooseCountryDialogFragment;
            if (fragment == null)
            {
                if (activity.IsVisible && !activity.IsFinishing)
                {
                    fragment = ChooseCountryDialogFragment.NewInstance();
                    fragment.Show(activity.SupportFragmentManager, nameof(ChooseCountryDialogFragment));
                    return fragment.ResultStream;
                }

                return Observable.Empty<ChooseCountryDialogResult>();
            }

            if (activity.IsVisible && !activity.IsFinishing)
            {
                return fragment.ResultStream;
            }

            return Observable.Empty<ChooseCountryDialogResult>();
        }

        /// <summary>
        /// Same pattern: a second call while the terms fragment is attached shares its result
        /// stream instead of opening another dialog.
        /// </summary>
        public IObservable<TalvoZoAcceptTermsDialogResult> ShowTalvoZoAcceptTermsDialog()
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return Observable.Empty<TalvoZoAcceptTermsDialogResult>();

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(TalvoZoAcceptTermsDialogFragment)) as
                    TalvoZoAcceptTermsDialogFragment;
            if (fragment == null)
            {
                if (activity.IsVisible && !activity.IsFinishing)
                {
                    fragment = TalvoZoAcceptTermsDialogFragment.NewInstance();
                    fragment.Show(activity.SupportFragmentManager, nameof(TalvoZoAcceptTermsDialogFragment));
                    return fragment.ResultStream;
                }

                return Observable.Empty<TalvoZoAcceptTermsDialogResult>();
            }

            if (activity.IsVisible && !activity.IsFinishing)
            {
                return fragment.ResultStream;
            }

            return Observable.Empty<TalvoZoAcceptTermsDialogResult>();
        }

        /// <summary>
        /// Same pattern as the other terms dialog, with its own fragment type and tag, so both
        /// terms dialogs can be attached at the same time.
        /// </summary>
        public IObservable<PlusAcceptTermsDialogResult> ShowPlusAcceptTermsDialog()
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return Observable.Empty<PlusAcceptTermsDialogResult>();

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(PlusAcceptTermsDialogFragment)) as
                    PlusAcceptTermsDialogFragment;
            if (fragment == null)
            {
                if (activity.IsVisible && !activity.IsFinishing)
                {
                    fragment = PlusAcceptTermsDialogFragment.NewInstance();
                    fragment.Show(activity.SupportFragmentManager, nameof(PlusAcceptTermsDialogFragment));
                    return fragment.ResultStream;
                }

                return Observable.Empty<PlusAcceptTermsDialogResult>();
            }

            if (activity.IsVisible && !activity.IsFinishing)
            {
                return fragment.ResultStream;
            }

            return Observable.Empty<PlusAcceptTermsDialogResult>();
        }

        /// <summary>
        /// Returns the general DialogResult type rather than a dedicated result; phoneNumber only
        /// reaches a newly created fragment.
        /// </summary>
        public IObservable<Mobile.Dialogs.DialogResult> ShowPlusLoginDialog(string phoneNumber)
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return Observable.Empty<Mobile.Dialogs.DialogResult>();

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(PlusLoginDialogFragment)) as PlusLoginDialogFragment;
            if (fragment == null)
            {
                if (activity.IsVisible && !activity.IsFinishing)
                {
                    fragment = PlusLoginDialogFragment.NewInstance(phoneNumber);
                    fragment.Show(activity.SupportFragmentManager, nameof(PlusLoginDialogFragment));
                    return fragment.ResultStream;
                }

                return Observable.Empty<Mobile.Dialogs.DialogResult>();
            }

            if (activity.IsVisible && !activity.IsFinishing)
            {
                return fragment.ResultStream;
            }

            return Observable.Empty<Mobile.Dialogs.DialogResult>();
        }

        /// <summary>
        /// Same pattern; if the activity is hidden or finishing, callers get an empty stream and no
        /// update prompt appears.
        /// </summary>
        public IObservable<AppUpdateRequiredDialogResult> ShowAppUpdateRequiredDialog()
        {
            var activity = BaseActivity.CurrentActivity;
            if (activity == null) return Observable.Empty<AppUpdateRequiredDialogResult>();

            var fragment =
                activity.SupportFragmentManager.FindFragmentByTag(nameof(AppUpdateRequiredDialogFragment)) as
                AppUpdateRequiredDialogFragment;
            if (fragment == null)
            {
                if (activity.IsVisible && !activity.IsFinishing)
                {
                    fragment = AppUpdateRequiredDialogFragment.NewInstance();
                    fragment.Show(activity.SupportFragmentManager, nameof(AppUpdateRequiredDialogFragment));
                    return fragment.ResultStream;
                }

                return Observable.Empty<AppUpdateRequiredDialogResult>();
            }

            if (activity.IsVisible && !activity.IsFinishing)
            {
                return fragment.ResultStream;
            }

            return Observable.Empty<AppUpdateRequiredDialogResult>();
        }
    }
}
