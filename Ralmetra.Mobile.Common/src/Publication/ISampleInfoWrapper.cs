/*
 * Links a sample to its full book's id and version, both settable.
 */
namespace Ralmetra.Mobile.Common.Publication
{
    public interface ISampleInfoWrapper
    {
        long FullBookId
        {
            get;
            set;
        }

        long FullBookVersion
        {
            get;
            set;
        }
    }
}
