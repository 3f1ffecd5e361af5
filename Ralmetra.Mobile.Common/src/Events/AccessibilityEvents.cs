/*
 * Defines accessibility messages sent through EventsHub: one for a change of focused element,
 * which carries an optional element, and requests to lock or unlock the UI. Private constructors
 * mean instances come only from each type's static Publish.
 */
using Ralmetra.Core.Utils.Client;
using Optional;

namespace Ralmetra.Mobile.Common.Events;

public static class AccessibilityEvents
{
    public class FocusedAccessibilityElementChanged<TElement>
    {
        private FocusedAccessibilityElementChanged(Option<TElement> element) => Element = element;

        public Option<TElement> Element { get; }

        public static void Publish(Option<TElement> element)
            => EventsHub.Publish(new FocusedAccessibilityElementChanged<TElement>(element));
    }
    
    public class AccessibilityUILockRequested
    {
        private AccessibilityUILockRequested() { }

        /// <summary>
        /// Each call publishes a new instance, unlike the shared one in the restart request.
        /// </summary>
        public static void Publish()
            => EventsHub.Publish(new AccessibilityUILockRequested());
    }

    public class AccessibilityUIUnlockRequested
    {
        private AccessibilityUIUnlockRequested() { }

        public static void Publish()
            => EventsHub.Publish(new AccessibilityUIUnlockRequested());
    }
}
