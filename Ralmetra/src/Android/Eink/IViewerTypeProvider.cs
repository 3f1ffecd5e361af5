/*
 * Returns a System.Type for each document format (EPUB, PDF, audio, MOBI), plus a launcher type
 * chosen from a VersionInfo.
 */
using System;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Android.Eink
{
    public interface IViewerTypeProvider
    {
        Type GetEpubViewerType();

        Type GetPdfViewerType();

        Type GetAudioViewerType();

        Type GetMobiViewerType();
        Type GetAppLauncherType(VersionInfo version);
    }
}
