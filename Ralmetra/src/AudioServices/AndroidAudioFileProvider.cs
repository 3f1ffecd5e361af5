using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Shared;

namespace Ralmetra.AudioServices
{
    public class AndroidAudioFileProvider : AudioFileProvider
    {
        public override string GetCoverPath(IVersionInfo doc)
        {
            return "file://" + base.GetCoverPath(doc);
        }
    }
}
