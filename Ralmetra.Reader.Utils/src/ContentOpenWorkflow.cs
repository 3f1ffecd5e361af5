/*
 * Decides how a publication version is opened: it either hands it to one of the abstract format
 * openers (epub, pdf, audio) that a platform subclass implements, or starts a lazy download
 * through LazyDownloadWorkflow when the content is not on the device. Open and OpenOrDownload both
 * end in OpenInner, which checks native format support and unlimited-subscription access before
 * dispatching, and reports problems through ShowOpenError. Several static helpers may switch a
 * version's PresentationMode between Ebook and Audio and save it, so the mode the opener sees can
 * differ from the stored one before the call. Static text helpers supply the download status
 * messages shown to the user.
 */
using Ralmetra.Mobile.Common.Publication;
using System;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.IoC;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Sync.Content;

namespace Ralmetra.Reader.Utils
{
	public abstract class ContentOpenWorkflow
	{
		/// <summary>
		/// Sentinel position passed to the openers when no explicit position is known; OpenInner
		/// also falls back to it when it swaps the version for a linked one.
		/// </summary>
		public const long DEFAULT_POSITION = -1;

		protected abstract void OpenEpub (VersionInfo ver, long position);

		protected abstract void OpenPdf (VersionInfo ver, long position);

		protected abstract void OpenAudio (VersionInfo ver, long position);

		protected abstract void ShowOpenError (string err);

		IUIMessageBox uiMessage;

		/// <summary>
		/// Builds the final download message for a state; any state other than FAILED, SUCCEED or
		/// CANCELLED yields null. Only the FAILED text includes the localized exception message, so
		/// e is read only in that case.
		/// </summary>
		public static string GetEndStateMessage (ContentDownloadState state, VersionInfo ver, Exception e)
		{
			string res = null;
			switch (state) 
			{
			case ContentDownloadState.FAILED:
				res = string.Format (StringResources.lazy_download_error, Db.Issue.getDisplayName (ver), 
					IoCContainer.Instance.Resolve<ILocalize> ().GetExceptionMessage(e));
				break;
			case ContentDownloadState.SUCCEED:
				res = string.Format (StringResources.lazy_download_success, Db.Issue.getDisplayName (ver));
				break;
			case ContentDownloadState.CANCELLED:
				res = string.Format (StringResources.lazy_download_cancelled, Db.Issue.getDisplayName (ver));
				break;
			}

			return res;
		}

		public static string GetStartDownloadText()
		{
			return StringResources.lazy_download_preparing;
		}

		public static string GetDownloadEnqueuedText()
		{
			return StringResources.lazy_download_enqueued;
		}

		public static string GetDownloadInProgressText()
		{
			return StringResources.lazy_downloading;
		}

		/// <summary>
		/// The message box is required because both download paths hand it on to
		/// LazyDownloadWorkflow.
		/// </summary>
		public ContentOpenWorkflow(IUIMessageBox mBox)
		{
			if (mBox == null) {
				throw new ArgumentNullException();
			}

			uiMessage = mBox;
		}

		/// <summary>
		/// Starts a download without checking whether content is already present, and passes an
		/// extra false argument that the call in OpenOrDownload does not pass.
		/// </summary>
		public virtual void Download(VersionInfo ver, IUIDownloadableItem uiItem)
		{
			if (ver == null) {
				throw new ArgumentNullException ("ver");
			}
			if (uiItem == null) {
				throw new ArgumentNullException ("uiItem");
			}
			LazyDownloadWorkflow.startDownload(ver, uiItem, false, uiMessage, false);
		}

		/// <summary>
		/// Opens local content directly; otherwise starts a lazy download if the content type
		/// allows it, or still attempts to open when lazy download is off for that type. uiItem is
		/// only required on the download path, so null is accepted when the content is already
		/// downloaded.
		/// </summary>
		public void OpenOrDownload(VersionInfo ver, IUIDownloadableItem uiItem, long position)
		{
			if (ver == null) {
				throw new ArgumentNullException("version");
			}

			if (ver.HasDownloadedContent()) {
				OpenInner (ver, position);
				return;
			}

			if (!CanLaunchLazyDownload (ver)) {
				Log.Warning (this, "item {0} is not fully downloaded, but cannot be lazy downloaded, type={1}",
					ver.DocumentName, ver.ContentType);
				OpenInner (ver, position);
			} else {
				if (uiItem != null) {
					LazyDownloadWorkflow.startDownload (ver, uiItem, false, uiMessage);
				} else {
					throw new ArgumentNullException ("uiItem");
				}
			}
		}

		/// <summary>
		/// Returns false when no version has that id, without raising.
		/// </summary>
		public bool Open(long versionInfoId, long position)
		{
			VersionInfo ver = VersionInfo.getById (versionInfoId);
			if (ver == null) {
				return false;
			}

			return Open(ver, position);
		}

		/// <summary>
		/// Unlike OpenOrDownload this never downloads: it returns false when content is missing,
		/// after possibly adjusting the presentation mode.
		/// </summary>
		public bool Open(VersionInfo ver, long position)
		{
			if (ver == null) {
				throw new ArgumentNullException("version");
			}

			// For synchrobooks without unlimited reading rights, the saved presentation mode is
			// moved to a side that is not unlimited before opening.
			if (ver.IsSynchrobook && ver.PresentationMode != null && !Config.Instance.CanReadUnlimited) {
				PrepareOpenInAvailablePresentationMode (ver);
			}

			if (ver.HasDownloadedContent()) {
				OpenInner(ver, position);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Points the mode at a side whose IsUnlimited is false, saving ver only when the mode
		/// changes. With no linked audiobook an Audio mode falls back to Ebook. Example: mode
		/// Audio, ebook with IsUnlimited false, audio with IsUnlimited true: audioIsUnlimited is
		/// false and ebookIsUnlimited true, so the mode becomes Ebook. When both flags are false
		/// nothing changes.
		/// </summary>
		public static void PrepareOpenInAvailablePresentationMode (VersionInfo ver)
		{
			if (ver == null || ver.PresentationMode == null) {
				return;
			}
			PresentationMode presentation = ver.PresentationMode.Value;
			// True when ver itself has IsUnlimited false; audioIsUnlimited below is computed the
			// same way for the linked audio version.
			bool ebookIsUnlimited = !ver.IsUnlimited;
			IVersionInfoRepository repository = IoCContainer.Instance.Resolve<IVersionInfoRepository> ();
			// The repository works on the IVersionInfo wrapper, so ver is wrapped through the
			// container first.
			IVersionInfo versionInfo = IoCContainer.Instance.Resolve<IVersionInfo> (new Parameter ("versionInfo", ver));
			IVersionInfo linkedVersionInfo = repository.GetAudioVersionInfoForEbook (versionInfo);
			if (linkedVersionInfo == null) {
				if (presentation == PresentationMode.Audio) {
					ver.PresentationMode = PresentationMode.Ebook;
					ver.save ();
				}
				return;
			}
			bool audioIsUnlimited = !linkedVersionInfo.IsUnlimited;
			if (!audioIsUnlimited && !ebookIsUnlimited)
			{
				return;
			}
			if (presentation == PresentationMode.Ebook)
			{
				if (ebookIsUnlimited)
				{
					return;
				}
				if (audioIsUnlimited)
				{
					ver.PresentationMode = PresentationMode.Audio;
					ver.save ();
					return;
				}
			}
			if (presentation == PresentationMode.Audio)
			{
				if (audioIsUnlimited)
				{
					return;
				}
				if (ebookIsUnlimited)
				{
					ver.PresentationMode = PresentationMode.Ebook;
					ver.save ();
					return;
				}
			}
		}

		/// <summary>
		/// Each known content type maps to its own lazy-download setting; any other value,
		/// including combined flag values, is logged and treated as not lazily downloadable.
		/// </summary>
		protected bool CanLaunchLazyDownload(VersionInfo ver)
		{
			switch (ver.ContentType) {
			case ContentType.Audio:
				return Config.Instance.SyncSettings.LazyAudioDownload;
			case ContentType.Epub:
				return Config.Instance.SyncSettings.LazyEpubDownload;
			case ContentType.Mobi:
				return Config.Instance.SyncSettings.LazyMobiDownload;
			case ContentType.Pdf:
				return Config.Instance.SyncSettings.LazyPdfDownload;
			}

			Log.Warning(this, "unknown content type {0}", ver.ContentType);
			return false;
		}

		public void OpenOrDownload(VersionInfo ver, IUIDownloadableItem uiItem)
		{
			OpenOrDownload (ver, uiItem, DEFAULT_POSITION);
		}
		
		/// <summary>
		/// Common dispatch for every open path. Manual items go straight to OpenEpub and skip all
		/// checks below. Otherwise the order is: format support, possible swap to a linked version
		/// that is not unlimited, access checks, TTS mode adjustment, then dispatch by type with
		/// epub tested before audio and pdf.
		/// </summary>
		void OpenInner (VersionInfo ver, long position)
		{
			if (ver.IsManual) {
				OpenEpub (ver, position);
				return;
			}

			INativeWrapper nativeLib = Platform.Instance.NativeLib;
			// Opening stops once this error has been shown.
			if (!nativeLib.SupportsHybridIssues && ver.IsHybrid || ver.IsMultiType && (ver.ContentType & ContentType.Epub) != 0) {
				showFormatNotSupportedErr(ver.ContentType);
				return;
			}
			// Without unlimited reading rights, a linked version that is not unlimited may be
			// opened instead; the position is reset since it may belong to the other version.
			if (ver.IsUnlimited && !Config.Instance.CanReadUnlimited) {
				ver = CheckUnlimitedVersionState (ver);
				position = DEFAULT_POSITION;
			}

			// Still unlimited here means either no swap was possible, or the user has unlimited
			// rights but may lack the specific audio access checked by CanUserOpenPublication.
			if (ver.IsUnlimited) {
				if (!Config.Instance.CanReadUnlimited) {
					UnlimitedAccess access = Config.Instance.GetUnlimitedAccess();
					string err = null;
					// NEED_SYNC gets its own message; every other access state shares the generic
					// one.
					if (access == UnlimitedAccess.NEED_SYNC) {
						err = StringResources.err_unlimited_need_sync;
					} else {
						err = StringResources.err_unlimited_access;
					}
					ShowOpenError(err);
					return;
				} else if (!CanUserOpenPublication(ver)) {
					ShowOpenError(StringResources.err_unlimited_access);
					return;
				}
			}
			HandleTTSPresentationMode(ver);
			ContentType type = ver.ContentType;

			if (ver.IsEpub) {
				OpenEpub(ver, position);
			}
			else if (ver.IsAudio) {
				if (!nativeLib.SupportsAudio) {
					showFormatNotSupportedErr(ver.ContentType);
					return;
				}

				OpenAudio(ver, position);
			}
			else if ((type & ContentType.Pdf) != 0) {
				if (!nativeLib.SupportsPdf) {
					showFormatNotSupportedErr (ver.ContentType);
					return;
				}

				OpenPdf (ver, position);
			} 
			else {
				showFormatNotSupportedErr (ver.ContentType);
			}
		}

		/// <summary>
		/// Returns false only for unlimited audio the subscription cannot cover: audio linked to an
		/// ebook needs CanAccessAudio, standalone audio needs CanAccessSingleAudiobook. As a side
		/// effect, an epub in Audio mode whose linked audiobook is unlimited is switched to Ebook
		/// and saved when neither audio access is granted; that epub still returns true.
		/// </summary>
		public static bool CanUserOpenPublication(VersionInfo ver)
		{
			var unlimitedInfo = Config.Instance.GetCurrentUnlimitedState();
			if (ver.IsEpub && ver.PresentationMode == PresentationMode.Audio && !unlimitedInfo.CanAccessAudio && !unlimitedInfo.CanAccessSingleAudiobook && ver.LinkedAudiobook != null && ver.LinkedAudiobook.IsUnlimited){
				ver.PresentationMode = PresentationMode.Ebook;
				ver.save();
			}
			if (ver.IsAudio && ver.IsUnlimited)
			{
				if(ver.LinkedEbookVersionId != null && !unlimitedInfo.CanAccessAudio)
				{
					return false;
				}
			}
			if (ver.IsAudio && ver.IsUnlimited)
			{
				if(ver.LinkedEbookVersionId == null && !unlimitedInfo.CanAccessSingleAudiobook)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// For items that are not unlimited, in Audio mode, whose linked audiobook is artificial
		/// voice, falls back to Ebook mode and saves when the user has neither audio access.
		/// </summary>
		public static void HandleTTSPresentationMode(VersionInfo ver)
		{
			if (!ver.IsUnlimited && ver.PresentationMode == PresentationMode.Audio)
			{
				var unlimitedInfo = Config.Instance.GetCurrentUnlimitedState();
				if (ver.LinkedAudiobook != null && ver.LinkedAudiobook.IsArtificialVoice && !unlimitedInfo.CanAccessAudio && !unlimitedInfo.CanAccessSingleAudiobook)
				{
					ver.PresentationMode = PresentationMode.Ebook;
					ver.save();
				}
			}
		}

		/// <summary>
		/// When ver is unlimited and unlimited reading is unavailable, returns a linked version
		/// that is not unlimited: the linked audiobook for an epub, the linked ebook for audio. In
		/// every other case, including missing links, ver is returned unchanged.
		/// </summary>
		public static VersionInfo CheckUnlimitedVersionState(VersionInfo ver)
		{
			if (ver.IsUnlimited && !Config.Instance.CanReadUnlimited) {
				if (ver.IsEpub) {
					IVersionInfo linkedAudiobook = IoCContainer.Instance.Resolve<IVersionInfoRepository> ().GetAudioVersionInfoForEbook (ver.Id);
					if (linkedAudiobook == null)
					{
						return ver;
					}
					VersionInfo audio = (VersionInfo) linkedAudiobook.VersionInfo;
					if (audio != null && !audio.IsUnlimited) {
						return audio;
					}
				}
				if (ver.IsAudio) {
					if (ver.LinkedEbookVersionId != null) {
						if (ver.LinkedEbook?.IsUnlimited == false)
						{
							return ver.LinkedEbook;
						}
					}
				}
			}

			return ver;
		}

		private void showFormatNotSupportedErr(ContentType type)
		{
			ShowOpenError (string.Format (StringResources.format_not_supported, type));
		}

		/// <summary>
		/// Same message as showFormatNotSupportedErr, exposed to subclasses with the version as
		/// input.
		/// </summary>
		protected void ShowDefaultError(VersionInfo ver)
		{
			ShowOpenError (string.Format (StringResources.format_not_supported, 
				ver.ContentType));
		}
	}
}
