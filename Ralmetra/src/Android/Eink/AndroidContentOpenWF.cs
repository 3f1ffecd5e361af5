/*
 * Opens a publication version in the Android activity that fits its format. The OpenEpub, OpenPdf
 * and OpenAudio overrides of ContentOpenWorkflow choose an activity type from the viewer type
 * provider. They build an intent carrying the version id, display name and position, and start it
 * for result, but only while no document version is current in the application state. Errors are
 * shown through the message box; the unlimited-access error becomes a device-limit hint when the
 * stored state reports that limit.
 */
using System;
using Ralmetra.Reader.Utils;
using Ralmetra.Reader.Utils.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Sync.Content;
using Android.Content;
using Android.App;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Common.Publication;
using PresentationMode = Ralmetra.Mobile.Common.Publication.PresentationMode;

namespace Ralmetra.Android.Eink
{
  class AndroidContentOpenWF : ContentOpenWorkflow
  {
    /// <summary>
    /// Intent extra key under which both GetOpenIntent overloads store the version id.
    /// </summary>
    public const string OPEN_DOC_ID = "open_doc_id";
    
    private readonly Activity ctx;
    private readonly IUIMessageBox mbox;
    private readonly IViewerTypeProvider typeProvider;

    private IDialogService DialogService { get { return IoCContainer.Instance.Resolve<IDialogService>(); } }

    internal AndroidContentOpenWF(
        Activity ctx, 
        IViewerTypeProvider typeProv,
        IUIMessageBox opener) : base(opener)
    {
      this.mbox = opener;
      this.typeProvider = typeProv;
      this.ctx = ctx;
    }

    protected internal const string INTENT_DOCUMENT_NAME = "name";
    internal const string INTENT_POSITION = "position";
    internal const string INTENT_FROM_OPEN_EPUB = "from_open_epub";

    private Intent GetOpenIntent(VersionInfo ver, long pos, Type activityType)
    {
      return GetOpenIntent(ctx, ver, pos, activityType);
    }

    /// <summary>
    /// SingleTop lets an existing instance on top of the task receive the intent instead of a new
    /// one; the id-only overload below leaves out this flag and the display name.
    /// </summary>
    public static Intent GetOpenIntent(Context context, VersionInfo ver, long pos, Type activityType)
    {
      Intent intent = new Intent();
      intent.SetClass(context, activityType);
      intent.AddFlags(ActivityFlags.SingleTop);
      intent.PutExtra(OPEN_DOC_ID, ver.Id);
      intent.PutExtra(INTENT_DOCUMENT_NAME, Issue.getDisplayName(ver));
      intent.PutExtra(INTENT_POSITION, pos);
      return intent;
    }

    public static Intent GetOpenIntent(Context context, long id, long pos, Type activityType)
    {
      Intent intent = new Intent();
      intent.SetClass(context, activityType);
      intent.PutExtra(OPEN_DOC_ID, id);
      intent.PutExtra(INTENT_POSITION, pos);
      return intent;
    }

    protected override void OpenEpub(VersionInfo ver, long pos)
    {
      try
      {
        // Called only to check that the EPUB's storage is reachable; on failure the user sees a
        // toast for 2000 ms, a report with the expected file path is sent, and nothing opens.
        Reader.IO.Docs.getContentPath(ver, "epub");
      }
      catch (Exception ex)
      {
        DialogService.ShowToast(Mobile.Localization.StringResources.ExternalStorageWithPublicationNotAvailable, 2000);
        BlackBox.TrySendReport(ex, Reader.IO.FileWorker.combinePaths(Reader.Db.Config.Instance.DocumentFolder, ver.FileName));
        return;
      }

      // A trashed linked audiobook switches the mode to text before the viewer type is chosen,
      // so the book opens in the text viewer.
      if (ver.IsEpub && ver.PresentationMode == PresentationMode.Audio)
      {
        var linkedAudiobook = ver.LinkedAudiobook;
        if (linkedAudiobook != null && linkedAudiobook.IsTrashed)
          ver.PresentationMode = PresentationMode.Ebook;
      }

      // Applications go to the app launcher; otherwise a null mode or Ebook picks the EPUB viewer,
      // and any other mode picks the audio viewer.
      Type activity = null;
      if (!ver.DocumentCategory.IsApplication)
        activity = ver.PresentationMode != null ? (
          ver.PresentationMode == PresentationMode.Ebook ?
          this.typeProvider.GetEpubViewerType() :
          this.typeProvider.GetAudioViewerType()
        ) : this.typeProvider.GetEpubViewerType();
      else
        activity = this.typeProvider.GetAppLauncherType(ver);

      Intent intent = GetOpenIntent(ver, pos, activity);
      if (intent == null)
        return;

      // Marks the intent as coming from this workflow; OpenAudio sets the same flag and OpenPdf
      // does not.
      intent.PutExtra(INTENT_FROM_OPEN_EPUB, true);

      // Znaczy, ze nie jest w aktualnie otwartej ksiazce
      if (Reader.ControlFlow.ApplicationState.Current.CurrentDocumentVersion == null)
        ctx.StartActivityForResult(intent, 14);
    }

    protected override void OpenPdf(VersionInfo ver, long pos)
    {
      Intent intent = GetOpenIntent(ver, pos, this.typeProvider.GetPdfViewerType());
      if (intent == null)
        return;

      if (Reader.ControlFlow.ApplicationState.Current.CurrentDocumentVersion == null)
        ctx.StartActivityForResult(intent, 14);
    }

    protected override void OpenAudio(VersionInfo ver, long pos)
    {
      // Unlike OpenEpub, the presentation mode is ignored and no storage check is made.
      Type activity = null;
      if (!ver.DocumentCategory.IsApplication)
        activity = this.typeProvider.GetAudioViewerType();

      Intent intent = GetOpenIntent(ver, pos, activity);
      if (intent == null)
        return;

      intent.PutExtra(INTENT_FROM_OPEN_EPUB, true);

      if (Reader.ControlFlow.ApplicationState.Current.CurrentDocumentVersion == null)
        ctx.StartActivityForResult(intent, 14);
    }

    protected override void ShowOpenError(string err)
    {
      // The hint replaces the generic unlimited-access text only when the stored unlimited state
      // reports DeviceLimitReached; every other error is shown as given.
      if (err == Mobile.Localization.StringResources.err_unlimited_access &&
          Reader.Db.Config.Instance.GetCurrentUnlimitedState().ErrorCode == Core.Comm.Packets.Responses.Unlimited.UnlimitedError.DeviceLimitReached)
      {
        err = Mobile.Localization.StringResources.DeviceLimitReachedHint;
      }
      this.mbox.ShowMessage(err);
    }
  }
}
