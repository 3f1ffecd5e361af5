/*
 * Logs media broadcasts for debugging: the intent's data URI and its read-only extra are each
 * appended to the log line when present, and nothing else is done with the intent.
 */
using Android.Content;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;

namespace Ralmetra.Mobile.Kindle
{
    public class MediaBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string mountPath = GetMountPath(intent)
                .Map(x => $" mountPath={x}")
                .ValueOr(string.Empty);
            string isReadOnly = GetReadOnly(intent)
                .Map(x => $" isReadOnly={x}")
                .ValueOr(string.Empty);

            this.LogDebug("OnReceive Action" + mountPath + isReadOnly);
        }

        private static Option<string> GetMountPath(Intent intent) =>
            intent.Data.SomeNotNull().Map(data => data.ToString());

        /// <summary>
        /// HasExtra is checked first so that an absent extra is left out of the log instead of
        /// appearing there as false.
        /// </summary>
        private static Option<bool> GetReadOnly(Intent intent)
        {
            if (!intent.HasExtra("read-only"))
            {
                return Option.None<bool>();
            }

            return Option.Some(intent.GetBooleanExtra("read-only", false));
        }
    }
}
