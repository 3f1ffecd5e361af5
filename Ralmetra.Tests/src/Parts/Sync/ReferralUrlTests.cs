using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Sync;
using Optional.Unsafe;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>The referral link that "recommend to friends" copies and shares, asked of the book service for the activated device.</summary>
    [TestFixture]
    public class ReferralUrlTests
    {
        [Test]
        public void Sync_KeepsTheAccountsLinkFromTheService()
        {
            using var account = new ServerAccount("referral");

            new ReferralUrlManager(account.Container).Sync();

            string link = null;
            account.RealmFactory.UseRepository((IUnlimitedInfoRepository unlimited) => link = unlimited.GetCurrent().ReferralUrl.ValueOrDefault());
            Assert.That(link, Does.StartWith($"http://{account.Server.Address}/").And.EndWith("/jan"));
        }
    }
}
