/*
 * A Xamarin.Essentials permission type that checks or requests only Android's runtime permission
 * to post notifications.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace Ralmetra.Droid.Native
{
    public class PostNotificationsPermission : BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            => new List<(string androidPermission, bool isRuntime)>
            {
                (global::Android.Manifest.Permission.PostNotifications, true)
            }.ToArray();
    }
}
