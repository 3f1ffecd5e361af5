/*
 * Credentials-only POST to "unlimited/recycle/". Among the shown UnlimitedPostReq subclasses, only
 * this one overrides RequiresHash to false.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public sealed class RecycleDeviceReq : UnlimitedPostReq
    {
        public RecycleDeviceReq(string host) :
            base(host, "unlimited/recycle/")
        {
        }

        protected override bool RequiresHash
        {
            get { return false; }
        }
    }
}
