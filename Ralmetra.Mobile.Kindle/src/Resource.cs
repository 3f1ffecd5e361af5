namespace Ralmetra.Mobile.Kindle
{
	/// <summary>
	/// Android resource ids of this library; the notification ids are ids so each notification
	/// kind keeps one slot.
	/// </summary>
	public partial class Resource
	{
		public partial class Id
		{
			public const int KindleConnectionHandlerErrorNotificationId = 0x7f0b1001;
			public const int KindleDetachedErrorNotificationId = 0x7f0b1002;
			public const int KindleTransferServiceNotificationId = 0x7f0b1003;
			public const int KindleTransferServiceErrorNotificationId = 0x7f0b1004;
		}
	}
}
