/*
 * Actions a dashboard panel can trigger, from buying pages and syncing to subscription, catalogue,
 * price list and support options.
 */
namespace Ralmetra.Events.Dashboard
{
    public enum PanelAction
    {
        BuyPages,
        Sync,
        ChangePaymentMethod,
        OpenCatalogue,
        RecycleDevice,
        UpgradeSubscription,
        ContactSupport,
        PriceList,
        ExtendSubscription,
        OpenGpSubscriptions,
    }
}
