// Stand-in for Mono.Android's Android.Views.Accessibility.AccessibilityEvent: an event's type,
// source view and text.
namespace Android.Views.Accessibility
{
	public sealed partial class AccessibilityEvent : Java.Lang.Object
	{
		AccessibilityEvent(EventTypes eventType) { EventType = eventType; }

		public EventTypes EventType { get; set; }
		public string ContentDescription { get; set; }
		public View Source { get; internal set; }

		public void SetSource(View source) => Source = source;

		public static AccessibilityEvent Obtain(EventTypes eventType) => new AccessibilityEvent(eventType);
	}
}
