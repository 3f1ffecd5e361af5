// Stand-in for Mono.Android's Android.Views.Autofill.AutofillManager: no autofill service runs here
// unless the host says one does; while one does, the manager keeps the session's views.
using System.Collections.Generic;

namespace Android.Views.Autofill
{
	public sealed partial class AutofillManager : Java.Lang.Object
	{
		readonly List<View> _session = new List<View>();

		/// <summary>Whether the device has the autofill framework and a service is picked (the host says).</summary>
		public static bool ServiceAvailable { get; set; }

		public bool IsAutofillSupported => ServiceAvailable;
		public bool IsEnabled => ServiceAvailable;

		/// <summary>The views the current session asked to fill.</summary>
		public IReadOnlyList<View> SessionViews => _session.ToArray();

		/// <summary>The views of the last committed session.</summary>
		public IReadOnlyList<View> CommittedViews { get; private set; } = new View[0];

		public void RequestAutofill(View view)
		{
			if (IsEnabled && view != null && !_session.Contains(view))
				_session.Add(view);
		}

		public void Commit()
		{
			CommittedViews = _session.ToArray();
			_session.Clear();
		}

		public void Cancel() => _session.Clear();
	}
}
