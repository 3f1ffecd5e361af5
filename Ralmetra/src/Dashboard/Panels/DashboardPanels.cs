using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Events.Dashboard;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Dashboard.Panels;

/// <summary>
/// The dashboard's subscription panels and the rules that decide which of them the stored
/// subscription state calls for. A server error hides every state panel: the error panel speaks
/// for it.
/// </summary>
public static class DashboardPanels
{
    /// <summary>
    /// Errors that have a panel of their own (device limit, word limit, awaiting payment) or that
    /// only mark a trial; the error panel covers the rest.
    /// </summary>
    private static readonly UnlimitedError[] ErrorsWithOwnPanel =
    {
        UnlimitedError.TRIAL, UnlimitedError.DEVICE_COUNT, UnlimitedError.WORD_LIMIT_REACHED, UnlimitedError.AwaitingPayment
    };

    public static IInfoPanel ErrorPanel(IUnlimitedInfo unlimitedInfo)
    {
        return new InfoPanel(PanelPriority.High, PanelKind.Negative,
            () => unlimitedInfo.HasError() && !ErrorsWithOwnPanel.Contains(unlimitedInfo.ErrorCode), PanelAction.ContactSupport)
        {
            Title = StringResources.Error,
            Description = unlimitedInfo.ServerErrorMessage.ValueOr(StringResources.UnknownErrorMessage),
            ActionTitle = StringResources.ContactSupportAction
        };
    }

    /// <summary>
    /// Where the plan allows no device of this kind only a bigger plan helps; otherwise a device
    /// slot is recycled.
    /// </summary>
    public static IInfoPanel DeviceLimitReachedPanel(IUnlimitedInfo unlimitedInfo, DeviceKind deviceKind)
    {
        var action = unlimitedInfo.ErrorCode == UnlimitedError.DEVICE_COUNT && unlimitedInfo.ShouldUpgradeSubscription(deviceKind)
            ? PanelAction.UpgradeSubscription
            : PanelAction.RecycleDevice;
        return new DeviceLimitPanel(unlimitedInfo.ErrorCode, action);
    }

    /// <summary>
    /// A user who never had a subscription is offered one.
    /// </summary>
    public static bool CanShowSubscriptionOfferPanel(IUnlimitedInfo unlimitedInfo)
    {
        return !unlimitedInfo.HasError() && unlimitedInfo.State == UnlimitedState.NEW_USER;
    }

    public static IInfoPanel SubscriptionOfferPanel()
    {
        return new InfoPanel(PanelPriority.Medium, PanelKind.Positive, PanelAction.PriceList)
        {
            Title = StringResources.AbonamentChooseThousandsEbooks,
            Description = StringResources.AbonamentReadWithoutLimitsRalmetra,
            ActionTitle = StringResources.AbonamentPlayTrial
        };
    }

    /// <summary>
    /// A running trial whose time is not over and whose clock has not been turned back.
    /// </summary>
    public static bool CanShowTrialPeriodInfoPanel(IUnlimitedInfo unlimitedInfo)
    {
        return !unlimitedInfo.HasError()
               && unlimitedInfo.State == UnlimitedState.TRIAL
               && unlimitedInfo.IsSubscriptionValid()
               && !unlimitedInfo.IsLocalTimeTempered();
    }

    public static IInfoPanel TrialPeriodInfoPanel(IUnlimitedInfo unlimitedInfo)
    {
        return new InfoPanel(PanelPriority.Medium, PanelKind.Positive, PanelAction.PriceList)
        {
            Title = StringResources.AbonamentTrialDaysLeft,
            Description = unlimitedInfo.DaysLeftInSubscription().ToString(),
            ActionTitle = StringResources.AbonamentPlayBuy
        };
    }

    /// <summary>
    /// Access that only a sync can renew: the time left offline is running out, it is over, or the
    /// device clock was turned back.
    /// </summary>
    public static bool CanShowNeedSyncPanel(IUnlimitedInfo unlimitedInfo)
    {
        if (unlimitedInfo.HasError() || unlimitedInfo.State == UnlimitedState.NEW_USER)
        {
            return false;
        }

        var access = unlimitedInfo.GetUnlimitedAccess();
        return access == UnlimitedAccess.NeedSync
               || access == UnlimitedAccess.OfflineExpired
               || unlimitedInfo.IsSubscriptionValidWithoutSync()
               || (unlimitedInfo.IsSubscriptionValid() && unlimitedInfo.IsLocalTimeTempered());
    }

    public static bool CanShowPaymentRejectedPanel(IUnlimitedInfo unlimitedInfo)
    {
        return unlimitedInfo.ErrorCode == UnlimitedError.AwaitingPayment
               || (!unlimitedInfo.HasError() && unlimitedInfo.State == UnlimitedState.REJECTED);
    }

    /// <summary>
    /// A payment taken by Google Play is mended there; any other method in the payment settings.
    /// </summary>
    public static IInfoPanel PaymentRejectedPanel(IUnlimitedInfo unlimitedInfo)
    {
        var action = unlimitedInfo.TransferMethod.Contains("google-play")
            ? PanelAction.OpenGpSubscriptions
            : PanelAction.ChangePaymentMethod;
        return new InfoPanel(PanelPriority.High, PanelKind.Negative, action)
        {
            Title = StringResources.AbonamentCheckSubscriptionPeriod1,
            Description = StringResources.AbonamentCheckSubscriptionPeriod2,
            ActionTitle = StringResources.AbonamentRenewMethod
        };
    }

    public static bool CanShowSubscriptionEndedPanel(IUnlimitedInfo unlimitedInfo)
    {
        return !unlimitedInfo.HasError()
               && (unlimitedInfo.State == UnlimitedState.TERMINATED || unlimitedInfo.State == UnlimitedState.EXPIRED)
               && !unlimitedInfo.IsSubscriptionValid();
    }

    public static IInfoPanel SubscriptionEndedPanel(IUnlimitedInfo unlimitedInfo)
    {
        return new InfoPanel(PanelPriority.Medium, PanelKind.Negative, PanelAction.ExtendSubscription)
        {
            Title = StringResources.AbonamentTerminated,
            Description = unlimitedInfo.SubscriptionName(),
            ActionTitle = StringResources.AbonamentPlayBuy
        };
    }

    /// <summary>
    /// The plan's words are used up and are not bought again by themselves.
    /// </summary>
    public static bool CanShowWordLimitReachedPanel(IUnlimitedInfo unlimitedInfo)
    {
        var limitReached = unlimitedInfo.ErrorCode == UnlimitedError.WORD_LIMIT_REACHED
                           || (!unlimitedInfo.HasError() && unlimitedInfo.State == UnlimitedState.WORD_LIMIT_REACHED);
        return limitReached && !unlimitedInfo.WordAutoPurchase;
    }

    public static IInfoPanel WordLimitReachedPanel()
    {
        return new InfoPanel(PanelPriority.High, PanelKind.Negative, PanelAction.BuyPages)
        {
            Title = StringResources.AbonamentTalvoZoWordLimitExceed,
            Description = StringResources.TalvoZoBuyAdditionalPages1,
            ActionTitle = StringResources.TalvoZoBuyAdditionalPages2
        };
    }
}

/// <summary>
/// The subscription-state panels that the stored subscription calls for.
/// </summary>
public static class UnlimitedInfoDashboardPanelsExtensions
{
    /// <summary>
    /// Ordered by priority, the most pressing first.
    /// </summary>
    public static IEnumerable<IDashboardPanelModel> DashboardPanels(this IUnlimitedInfo unlimitedInfo)
    {
        var panels = new List<IDashboardPanelModel>();
        if (Panels.DashboardPanels.CanShowSubscriptionOfferPanel(unlimitedInfo))
        {
            panels.Add(Panels.DashboardPanels.SubscriptionOfferPanel());
        }

        if (Panels.DashboardPanels.CanShowTrialPeriodInfoPanel(unlimitedInfo))
        {
            panels.Add(Panels.DashboardPanels.TrialPeriodInfoPanel(unlimitedInfo));
        }

        if (Panels.DashboardPanels.CanShowNeedSyncPanel(unlimitedInfo))
        {
            panels.Add(new NeedSyncPanel());
        }

        if (Panels.DashboardPanels.CanShowPaymentRejectedPanel(unlimitedInfo))
        {
            panels.Add(Panels.DashboardPanels.PaymentRejectedPanel(unlimitedInfo));
        }

        if (Panels.DashboardPanels.CanShowSubscriptionEndedPanel(unlimitedInfo))
        {
            panels.Add(Panels.DashboardPanels.SubscriptionEndedPanel(unlimitedInfo));
        }

        if (Panels.DashboardPanels.CanShowWordLimitReachedPanel(unlimitedInfo))
        {
            panels.Add(Panels.DashboardPanels.WordLimitReachedPanel());
        }

        return panels.OrderBy(panel => panel.Priority).ToList();
    }
}
