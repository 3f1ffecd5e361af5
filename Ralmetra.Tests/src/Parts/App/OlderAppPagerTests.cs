using Android.OS;
using Android.Support.V4.View;
using AndroidX.Fragment.App;
using Ralmetra.Adapters;
using SupportFragment = Android.Support.V4.App.Fragment;

namespace Ralmetra.Tests.Parts.App;

[TestFixture]
public class OlderAppPagerTests
{
    /// <summary>A page that keeps a note in its saved state.</summary>
    private sealed class NotePage : SupportFragment
    {
        public string Note;

        public override void OnCreate(Bundle savedInstanceState) => Note = savedInstanceState?.GetString("note");

        public override void OnSaveInstanceState(Bundle outState) => outState.PutString("note", Note);
    }

    private sealed class Pages : MainScreenFragmentStatePagerAdapter
    {
        public Pages(FragmentManager fm) : base(fm) { }

        public override int Count => 3;

        public override SupportFragment GetItem(int position) => new NotePage();
    }

    [Test]
    public void APageThePagerDropped_ComesBackWithTheStateItLeft()
    {
        var activity = new FragmentActivity();
        var pager = new ViewPager(activity) { Id = 7 };
        var pages = new Pages(activity.SupportFragmentManager);
        pager.Adapter = pages;
        var first = (NotePage)pages.InstantiateItem(pager, 0);
        first.Note = "page one, scrolled to the end";

        pager.SetCurrentItem(2);
        Assert.That(activity.SupportFragmentManager.Fragments, Does.Not.Contain(first));

        pager.SetCurrentItem(0);
        var again = (NotePage)pages.InstantiateItem(pager, 0);
        Assert.That(again, Is.Not.SameAs(first));
        Assert.That(again.Note, Is.EqualTo("page one, scrolled to the end"));
    }

    [Test]
    public void APageAnOrderShowsFirst_ComesBackWithTheStateItLeft()
    {
        var activity = new FragmentActivity();
        var pager = new ViewPager(activity) { Id = 7 };
        var pages = new Pages(activity.SupportFragmentManager);
        pages.ChangePagesOrder(new[] { 1, 2, 0 });
        pager.Adapter = pages;
        var first = (NotePage)pages.InstantiateItem(pager, 0);
        first.Note = "the last page, shown first";

        pager.SetCurrentItem(2);
        pager.SetCurrentItem(0);
        var again = (NotePage)pages.InstantiateItem(pager, 0);
        Assert.That(again, Is.Not.SameAs(first));
        Assert.That(again.Note, Is.EqualTo("the last page, shown first"));
    }
}
