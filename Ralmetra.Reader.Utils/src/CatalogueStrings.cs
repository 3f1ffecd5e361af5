/*
 * Builds the catalogue and purchase texts shown to users from localized StringResources formats
 * and server response objects. Most texts have an [Obsolete] overload for the older response type
 * and one for the "New" type, with the same logic, so a change must be made in both. Count words
 * come from resolving ILocalize through IoCContainer.Instance on each call and passing a key
 * prefix plus the count to GetInfectionText.
 */
using System;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Reader.Utils
{
	public static class CatalogueStrings
	{
		[Obsolete]
		public static string getSubscriptionsLeftText (DetailedPaperResponse item) {
			// Text is produced only for the most recent version with a valid subscription. Every
			// other case, including a negative SubscribedIssuesLeft, returns null, so callers must
			// handle null.
			if (item.Version == item.MostRecentVersion && item.HasValidSubscription) {
				if (item.SubscribedIssuesLeft > 0) {
					// For example, 3 issues left gives sub_issues_left, then "3", then the
					// "subs_issue_" text for 3, joined by single spaces.
					return string.Format ("{0} {1} {2}",
						StringResources.sub_issues_left,
						item.SubscribedIssuesLeft,
						IoCContainer.Instance.Resolve<ILocalize> ().GetInfectionText ("subs_issue_", item.SubscribedIssuesLeft));
				} else if (item.SubscribedIssuesLeft == 0) {
					// Zero remaining issues gets its own message instead of a count.
					return StringResources.sub_last_one;
				}
			}

			return null;
		}


		public static string getSubscriptionsLeftText (DetailedPaperNewResponse item)
		{
			if (item.BookVersion == item.MostRecentVersion && item.HasValidSubscription)
			{
				if (item.SubscribedIssuesLeft > 0)
				{
					return string.Format("{0} {1} {2}",
						StringResources.sub_issues_left,
						item.SubscribedIssuesLeft,
						IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("subs_issue_", item.SubscribedIssuesLeft));
				}
				else if (item.SubscribedIssuesLeft == 0)
				{
					return StringResources.sub_last_one;
				}
			}

			return null;
		}

        public static string getBuyAckDialogTitle(long? subId, bool hasCurrent, string title)
        {
            // The result is the Buy resource, a space, and the title in double quotes.
            return ($"{StringResources.Buy} \"{title}\"");
        }

		[Obsolete]
		public static string getCurrentBalanceText (BuyAckResponse ack) {
			// Loyalty members see their points as well as their money. Any other ack, including an
			// AccountInfoResponse that is not in loyalty, falls through to the plain balance
			// format.
			if (ack is AccountInfoResponse) {
				var accInfo = (AccountInfoResponse)ack;
				if (accInfo.IsInLoyality) {
					var stringPoints = IoCContainer.Instance.Resolve<ILocalize> ().GetInfectionText ("point_count_", accInfo.PointsCurrent);
					// balance_points_current receives four arguments in this order: balance,
					// currency, point count, and the "point_count_" word for that count.
					return string.Format (StringResources.balance_points_current, accInfo.CurrentBalance, accInfo.Currency, accInfo.PointsCurrent, stringPoints);
				}
			}

			return string.Format (StringResources.balance_current, ack.CurrentBalance, ack.Currency);
		}

		public static string getCurrentBalanceText (BuyAckNewResponse ack)
		{
			if (ack is AccountInfoNewResponse)
			{
				var accInfo = (AccountInfoNewResponse)ack;
				if (accInfo.IsInLoyality)
				{
					var stringPoints = IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("point_count_", accInfo.PointsCurrent);
					return string.Format(StringResources.balance_points_current, accInfo.CurrentBalance, accInfo.Currency, accInfo.PointsCurrent, stringPoints);
				}
			}

			return string.Format(StringResources.balance_current, ack.CurrentBalance, ack.Currency);
		}

		[Obsolete]
		public static string getFutureBalanceText (BuyAckResponse ack) {
			return string.Format (StringResources.balance_after, ack.BalanceAfter, ack.Currency);
		}

		public static string getFutureBalanceText (BuyAckNewResponse ack)
		{
			return string.Format(StringResources.balance_after, ack.BalanceAfter, ack.Currency);
		}

		[Obsolete]
		public static string getInsufficientBalanceMessage (BuyAckResponse ack) {
			// The format is first chosen per country by mapping Config.Instance.Country through
			// CountryConvert.FromISOCode and ICountryLocalize. It is then filled with the current
			// balance and currency.
			return string.Format (IoCContainer.Instance.Resolve<Ralmetra.Mobile.I18n.ICountryLocalize> ().GetLocalizedText (Ralmetra.Mobile.I18n.CountryConvert.FromISOCode(Ralmetra.Reader.Db.Config.Instance.Country), StringResources.balance_insufficient), ack.CurrentBalance, ack.Currency);
		}

		public static string getInsufficientBalanceMessage(BuyAckNewResponse ack)
		{
			return string.Format(IoCContainer.Instance.Resolve<Ralmetra.Mobile.I18n.ICountryLocalize>().GetLocalizedText(Ralmetra.Mobile.I18n.CountryConvert.FromISOCode(Ralmetra.Reader.Db.Config.Instance.Country), StringResources.balance_insufficient), ack.CurrentBalance, ack.Currency);
		}

		public static string getFutureBuyCompletedText (string title, long futureVersion) {
			// Joins two formats with a space: buy_ended, then buy_future filled with the title and
			// the future version number.
			return string.Format ("{0} {1}", StringResources.buy_ended, string.Format (StringResources.buy_future, title, futureVersion));
		}

		[Obsolete]
		public static string getSubscriptionTypeText (SubscriptionData data) {
			return GetSubscriptionType (data.NumberOfMonths, data.NumberOfIssues);
		}

		public static string getSubscriptionTypeText (Core.Comm.Packets.Responses.Catalogue.New.SubscriptionDataNew data) {
			return GetSubscriptionType (data.NumberOfMonths, data.NumberOfIssues);
		}

		/// <summary>
		/// Month counts 1, 3, 6 and 12 map to named period resources. Any other count goes to the
		/// default branch; for example, 2 months with 8 issues prints subs_generic, 2, the "month_"
		/// word for 2, a dash, 8 and the "subs_issue_" word for 8.
		/// </summary>
		private static string GetSubscriptionType (int months, int issues) {
			switch (months) {
			case 1:
				return string.Format ("{0} - {1} {2}", StringResources.subs_month, issues, IoCContainer.Instance.Resolve<ILocalize> ().GetInfectionText ("subs_issue_", issues));

			case 3:
				return string.Format ("{0} - {1} {2}", StringResources.subs_quarter, issues, IoCContainer.Instance.Resolve<ILocalize> ().GetInfectionText ("subs_issue_", issues));

			case 6:
				return string.Format ("{0} - {1} {2}", StringResources.subs_half, issues, IoCContainer.Instance.Resolve<ILocalize> ().GetInfectionText ("subs_issue_", issues));

			case 12:
				return string.Format ("{0} - {1} {2}", StringResources.subs_year, issues, IoCContainer.Instance.Resolve<ILocalize> ().GetInfectionText ("subs_issue_", issues));

			default:
				return string.Format ("{0} {1} {2} - {3} {4}", StringResources.subs_generic, months, IoCContainer.Instance.Resolve<ILocalize> ().GetInfectionText ("month_", months), issues, IoCContainer.Instance.Resolve<ILocalize> ().GetInfectionText ("subs_issue_", issues));
			}
		}
	}
}
