/*
 * Extends the analytics client with Android setup from a context and with tracking of the current
 * activity.
 */
using Android.App;
using Android.Content;
using Ralmetra.Mobile.Analytics;

namespace Ralmetra.Droid
{
	public interface IDroidAnalyticsClient : IAnalyticsClient
	{
		void Init(Context context);

		void SetActivity(Activity activity);

		void ClearActivity(Activity activity);
	}
}
