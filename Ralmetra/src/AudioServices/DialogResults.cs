using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.I18n;

namespace Ralmetra.AudioServices
{
    /// <summary>
    /// Result of the retail purchase dialog. Points is null when no points value was chosen; the
    /// unlimited-payment flag defaults to false. Both stay settable after construction.
    /// </summary>
    public class RetailBuyDialogResult
    {
        public DialogResult DialogResult { get; }

        public int? Points { get; set; }

        public bool ChargeFromUnlimitedPaymentMethod { get; set; }

        public RetailBuyDialogResult(DialogResult dialogResult,
            int? points = null,
            bool chargeFromUnlimitedPaymentMethod = false)
        {
            DialogResult = dialogResult;
            Points = points;
            ChargeFromUnlimitedPaymentMethod = chargeFromUnlimitedPaymentMethod;
        }
    }

    /// <summary>
    /// Result of the adult-content dialog, carrying the item it was shown for so the subscriber can
    /// tell which item the answer applies to.
    /// </summary>
    public class AdultOnlyDialogResult
    {
        public DialogResult DialogResult { get; }
        public bool DoNotAskAgain { get; }
        public long ItemId { get; }

        public AdultOnlyDialogResult(DialogResult dialogResult, bool doNotAskAgain, long itemId)
        {
            DialogResult = dialogResult;
            DoNotAskAgain = doNotAskAgain;
            ItemId = itemId;
        }
    }

    public class PhoneNumberPromptDialogResult
    {
        public DialogResult DialogResult { get; }
        public string PhoneNumber { get; }

        public PhoneNumberPromptDialogResult(DialogResult dialogResult, string phoneNumber)
        {
            DialogResult = dialogResult;
            PhoneNumber = phoneNumber;
        }
    }

    public class ChooseCountryDialogResult
    {
        public DialogResult DialogResult { get; }
        public string CountryName { get; }
        public Country Country { get; }

        public ChooseCountryDialogResult(DialogResult dialogResult, string countryName, Country country)
        {
            DialogResult = dialogResult;
            CountryName = countryName;
            Country = country;
        }
    }

    public class TalvoZoAcceptTermsDialogResult
    {
        public DialogResult DialogResult { get; }
        public bool TermsAccepted { get; }

        public TalvoZoAcceptTermsDialogResult(DialogResult dialogResult, bool termsAccepted)
        {
            DialogResult = dialogResult;
            TermsAccepted = termsAccepted;
        }
    }

    /// <summary>
    /// The phone number travels with the terms answer so the caller can go on to the login dialog
    /// with it.
    /// </summary>
    public class PlusAcceptTermsDialogResult
    {
        public DialogResult DialogResult { get; private set; }
        public bool TermsAccepted { get; private set; }
        public string PhoneNumber { get; private set; }

        public PlusAcceptTermsDialogResult(DialogResult dialogResult, bool termsAccepted, string phoneNumber)
        {
            DialogResult = dialogResult;
            TermsAccepted = termsAccepted;
            PhoneNumber = phoneNumber;
        }
    }
}
