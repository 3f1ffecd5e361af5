/*
 * Extends the shared dialog service with Android-specific dialogs. Most methods return an
 * IObservable of a result type, and callers receive the dialog's outcome through it.
 * HideRetailBuyDialog, ShowRateAppDialog and ShowPasswordPromptDialog return void, so no result
 * comes back from them.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Dialogs;

namespace Ralmetra.AudioServices
{
    public interface IAndroidDialogService : IRalmetraDialogService
    {
        /// <summary>
        /// Generic over the list item type T, which must derive from DialogListItem; the result
        /// type carries the same T.
        /// </summary>
        IObservable<CatalogueFiltersDialogResult<T>> ShowCatalogueFiltersDialog<T>(
            IEnumerable<T> formatFilters,
            bool unlimitedOnly) where T : DialogListItem;

        void HideRetailBuyDialog();

        /// <summary>
        /// Takes the item's details and the account information, which the dialog works from.
        /// </summary>
        IObservable<RetailBuyDialogResult> ShowRetailBuyDialog(
            DetailedItemNewResponse detailedItem,
            AccountInfoNewResponse accountInfo);

        IObservable<AdultOnlyDialogResult> ShowAdultOnlyDialog(long itemId);

        void ShowRateAppDialog();

        void ShowPasswordPromptDialog();

        IObservable<PhoneNumberPromptDialogResult> ShowPhoneNumberPromptDialog(string content);

        IObservable<ChooseCountryDialogResult> ShowChooseCountryDialog();

        IObservable<TalvoZoAcceptTermsDialogResult> ShowTalvoZoAcceptTermsDialog();

        IObservable<PlusAcceptTermsDialogResult> ShowPlusAcceptTermsDialog();

        IObservable<DialogResult> ShowPlusLoginDialog(string phoneNumber);

        /// <summary>
        /// Each flag chooses whether one permission group is included in the dialog.
        /// </summary>
        IObservable<DialogResult> ShowPermissionsDialog(bool includeStoragePermission, bool includePhoneStatePermission, bool includeLocationPermission);
    }
}
