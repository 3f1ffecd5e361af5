/*
 * Plain data holder with four text fields and one flag for showing a link.
 */
namespace Ralmetra.Kindle.Common.Views
{
    internal class UserUnlimitedInfo
    {
        public string PacketName;
        public string TransferMethod;
        public string ValidTo;

        public string SpecialMessage;

        public bool IsShowLink;
    }
}
