/*
 * Dialogs that show messages, confirm a download start or cancel, and choose a content type.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Content
{
    public interface IUIMessageBox
    {
        void ShowMessage(string m);
        bool AskDownloadStart(VersionInfo ver);
        bool AskDownloadCancel (VersionInfo ver);
        bool SelectContentType (VersionInfo ver, out ContentType type);
    }
}
