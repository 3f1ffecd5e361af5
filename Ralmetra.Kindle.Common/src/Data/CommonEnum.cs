using System;

namespace Ralmetra.Kindle.Common.Data
{
	/// <summary>
	/// Flag values can be combined. For example, Epub | Mobi is 9.
	/// </summary>
	[Flags]
	public enum KindleContentType
	{
		None = 0,
		Epub = 1 << 0, //1
		Pdf = 1 << 1, //2
		Audio = 1 << 2, //4
		Mobi = 1 << 3, //8
	}

	public enum KindlePublicationModelState
	{
		NotSelected,
		Selected,
		Error
	}

	public enum KindleDevicePublicationStatus
	{
		Unknown,

		/// <summary>
		/// Książka została wygenerowana po drugiej stronie ale nie została przesłana na urządzenie. Taka książka może bo przesłana i ma status LoadedOnDevice
		/// </summary>
		New,
		RemovedFromDevice,
		LoadedOnDevice,
		InPreparing,
		PublicationAtDevice,
		NotReadyToSync,
		WasAlreadyDownloadedInUnlimited,
	}

	public enum KindleUnlimitedAccess
	{
		None,
		NeedSync,
		ReadOnly,
		DownloadOnly,
		Full
	}
}
