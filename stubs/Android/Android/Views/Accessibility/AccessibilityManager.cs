// Stand-in for Mono.Android's Android.Views.Accessibility.AccessibilityManager: says whether an
// accessibility service (a screen reader) runs and keeps the events views send while one does.
using System.Collections.Generic;

namespace Android.Views.Accessibility
{
	public sealed partial class AccessibilityManager : Java.Lang.Object
	{
		static readonly List<AccessibilityEvent> SentEvents = new List<AccessibilityEvent>();

		/// <summary>True while an accessibility service runs (none does unless the host says so).</summary>
		public static bool ServiceRunning { get; set; }

		public bool IsEnabled => ServiceRunning;
		public bool IsTouchExplorationEnabled => ServiceRunning;

		/// <summary>The events sent while a service ran, oldest first.</summary>
		public static IReadOnlyList<AccessibilityEvent> Events
		{
			get { lock (SentEvents) return SentEvents.ToArray(); }
		}

		internal static void Sent(AccessibilityEvent e)
		{
			if (!ServiceRunning)
				return;
			lock (SentEvents)
				SentEvents.Add(e);
		}
	}
}
