/*
 * One stored content part, with a settable downloaded size and a Save call.
 */
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Common.Publication
{
    public interface IContentInfoWrapper
    {
        int DownloadedSize
        {
            get;
            set;
        }

        void Save();
    }
}
