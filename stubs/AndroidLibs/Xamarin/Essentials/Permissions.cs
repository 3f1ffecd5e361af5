// Stand-in for Xamarin.Essentials' Android Permissions: a permission that Android grants at install
// (not a runtime one) is granted; a runtime one holds the answer last given to the app for it
// (Platform.OnRequestPermissionsResult), denied until then. A request shows no prompt here: it answers
// what is held.
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public static partial class Permissions
	{
		public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
			=> new TPermission().CheckStatusAsync();

		public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
			=> new TPermission().RequestAsync();

		public abstract partial class BasePermission
		{
			public abstract Task<PermissionStatus> CheckStatusAsync();

			public abstract Task<PermissionStatus> RequestAsync();
		}

		public partial class BasePlatformPermission : BasePermission
		{
			public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions
				=> new (string androidPermission, bool isRuntime)[0];

			public override Task<PermissionStatus> CheckStatusAsync()
			{
				var granted = RequiredPermissions.All(permission =>
					!permission.isRuntime || Platform.IsGranted(permission.androidPermission));
				return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
			}

			public override Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
		}

		/// <summary>Reading shared storage: a runtime permission before Android 13, which no longer has it.</summary>
		public partial class StorageRead : BasePlatformPermission
		{
			public override (string androidPermission, bool isRuntime)[] RequiredPermissions
				=> global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Tiramisu
					? new (string androidPermission, bool isRuntime)[0]
					: new[] { ("android.permission.READ_EXTERNAL_STORAGE", true) };
		}

		public partial class Phone : BasePlatformPermission
		{
			public override (string androidPermission, bool isRuntime)[] RequiredPermissions
				=> new[] { ("android.permission.READ_PHONE_STATE", true) };
		}
	}
}
