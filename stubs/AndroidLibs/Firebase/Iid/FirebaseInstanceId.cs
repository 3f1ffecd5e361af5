// Stand-in for Xamarin.Firebase.Iid's Firebase.Iid.FirebaseInstanceId: an instance id needs Google Play
// services, which this machine lacks, so the task fails as it does on such a device.
namespace Firebase.Iid
{
	public partial class FirebaseInstanceId : Java.Lang.Object
	{
		FirebaseInstanceId() { }

		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

		public Android.Gms.Tasks.Task GetInstanceId()
			=> Android.Gms.Tasks.Task.FromException(new Java.IO.IOException("SERVICE_NOT_AVAILABLE"));
	}
}
