// Stand-in for Mono.Android's Android.Media.AudioUsageKind.
namespace Android.Media
{
	public enum AudioUsageKind
	{
		Unknown = 0,
		Media = 1,
		VoiceCommunication = 2,
		Alarm = 4,
		Notification = 5,
		AssistanceNavigationGuidance = 12,
		Game = 14,
		Assistant = 16,
	}
}
