/*
 * Dashboard view events, each created only through its static Publish and sent on the shared
 * events hub.
 */
namespace Ralmetra.Events.Dashboard;

using Core.Utils.Client;


public static class DashboardViewEvents
{
    public class DashboardOpened
    {
        /// <summary>
        /// Private constructor plus one static instance, so every publish sends the same object.
        /// </summary>
        DashboardOpened() { }
        public static void Publish(){
            EventsHub.Publish(Instance);
        }

        static DashboardOpened Instance = new();
    }

    public struct PanelActionRequested
    {
        public PanelAction Kind { get; }

        PanelActionRequested(PanelAction kind)
        {
            Kind = kind;
        }
        public static void Publish(PanelAction kind){
            EventsHub.Publish(new PanelActionRequested(kind));
        }
    }
}
