using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Publication;

namespace Ralmetra.Extensions
{
    public static class AudioPublicationCoverExtensions
    {
        /// <summary>
        /// The path of the publication's square cover on the device, or the placeholder source while
        /// the cover service still downloads it.
        /// </summary>
        public static string GetAudioPublicationCoverPath(this IPublication publication)
        {
            return IoCContainer.Instance.Resolve<ICoverService>().RetrieveCover(publication).Path;
        }
    }
}
