/*
 * Checks the three kinds of publication cover built by PublicationCover: placeholder, local file
 * and remote URI. Each kind is expected to report its CoverType, carry its Path and answer true to
 * exactly one of IsPlaceholder, IsLocal and IsRemote. The equality tests require two covers to
 * match only when both type and path match. They also check that the default EqualityComparer,
 * Equals, GetHashCode and the == and != operators all agree on that rule.
 */
using Ralmetra.Publication;
using NUnit.Framework;

namespace Ralmetra.Tests.Publication;

[TestFixture]
public class PublicationCoverTests
{
    [Test]
    public void PlaceHolderCoverSetup()
    {
        //Given
        var cover = PublicationCover.PlaceHolder;

        //Then
        Assert.AreEqual(CoverType.PlaceHolder, cover.CoverType);
        // A placeholder has no path of its own and is expected to carry the common placeholder
        // source constant.
        Assert.AreEqual(Mobile.Common.Consts.PlaceholderSource, cover.Path);
        Assert.IsTrue(cover.IsPlaceholder());
        Assert.IsFalse(cover.IsLocal());
        Assert.IsFalse(cover.IsRemote());
    }

    [Test]
    public void LocalCoverSetup()
    {
        //Given
        var path = "cover.jpg";
        var cover = PublicationCover.Local(path);

        //Then
        Assert.AreEqual(CoverType.Local, cover.CoverType);
        // A local cover keeps the given path exactly as it was passed.
        Assert.AreEqual(path, cover.Path);
        Assert.IsFalse(cover.IsPlaceholder());
        Assert.IsTrue(cover.IsLocal());
        Assert.IsFalse(cover.IsRemote());
    }

    [Test]
    public void RemoteCoverSetup()
    {
        var path = new Uri("https://covers.example/cover.jpg");
        var cover = PublicationCover.Remote(path);

        //Then
        Assert.AreEqual(CoverType.Remote, cover.CoverType);
        Assert.AreEqual(path.ToString(), cover.Path);
        Assert.IsFalse(cover.IsPlaceholder());
        Assert.IsFalse(cover.IsLocal());
        Assert.IsTrue(cover.IsRemote());
    }

    [Test]
    public void EqualityTests()
    {
        //Given
        var cover1 = PublicationCover.PlaceHolder;
        var cover2 = PublicationCover.PlaceHolder;
        // PlaceHolder is read twice, and the two reads must compare equal by value whether or not
        // they return the same instance.
        Assert.IsTrue(EqualityComparer<PublicationCover>.Default.Equals(cover1, cover2));
        var cover3 = PublicationCover.PlaceHolder;
        var path = "cover.jpg";
        var cover4 = PublicationCover.Local(path);
        Assert.IsFalse(EqualityComparer<PublicationCover>.Default.Equals(cover3, cover4));

        var cover5 = PublicationCover.Local(path);
        var cover6 = PublicationCover.Local(path);

        // A local cover with an empty path must differ from one with a path, which shows the path
        // takes part in the comparison and not only the type.
        var cover7 = PublicationCover.Local(string.Empty);
        Assert.IsTrue(EqualityComparer<PublicationCover>.Default.Equals(cover5, cover6));
        Assert.IsFalse(EqualityComparer<PublicationCover>.Default.Equals(cover5, cover7));

        var path1 = new Uri("https://covers.example/cover.jpg");
        var cover8 = PublicationCover.Remote(path1);
        // A remote cover must differ from both the placeholder and a local cover, even though
        // "cover.jpg" is also the last segment of the remote URI.
        Assert.IsFalse(EqualityComparer<PublicationCover>.Default.Equals(cover3, cover8));
        Assert.IsFalse(EqualityComparer<PublicationCover>.Default.Equals(cover4, cover8));

        var cover9 = PublicationCover.Remote(path1);

        var cover10 = PublicationCover.Remote(path1);
        // cover1.jpg differs from cover.jpg by one character, so even a small path difference must
        // make two remote covers unequal.
        var cover11 = PublicationCover.Remote(new Uri("https://covers.example/cover1.jpg"));
        Assert.IsTrue(EqualityComparer<PublicationCover>.Default.Equals(cover9, cover10));
        Assert.IsFalse(EqualityComparer<PublicationCover>.Default.Equals(cover9, cover11));
    }

    /// <summary>
    /// Repeats the equality cases through the instance Equals method instead of through the
    /// comparer.
    /// </summary>
    [Test]
    public void Equals_Compare_CoverType_And_Path()
    {
        //Given
        var cover1 = PublicationCover.PlaceHolder;
        var path = "cover.jpg";
        var cover2 = PublicationCover.Local(path);
        Assert.IsFalse(cover1.Equals(cover2));

        var cover3 = PublicationCover.Local(path);

        var cover4 = PublicationCover.Local(path);

        var cover5 = PublicationCover.Local(string.Empty);
        Assert.IsTrue(cover3.Equals(cover4));
        Assert.IsFalse(cover3.Equals(cover5));


        var path1 = new Uri("https://covers.example/cover.jpg");
        var cover6 = PublicationCover.Remote(path1);
        Assert.IsFalse(cover1.Equals(cover6));
        Assert.IsFalse(cover2.Equals(cover6));

        var cover7 = PublicationCover.Remote(path1);

        var cover8 = PublicationCover.Remote(path1);

        var cover9 = PublicationCover.Remote(new Uri("https://covers.example/cover1.jpg"));
        Assert.IsTrue(cover7.Equals(cover8));
        Assert.IsFalse(cover7.Equals(cover9));
    }

    [Test]
    public void GetHashCode_Compare_CoverType_And_Path()
    {
        //Given
        var cover1 = PublicationCover.PlaceHolder;
        var path = "cover.jpg";
        var cover2 = PublicationCover.Local(path);
        // Unequal hashes are asserted here, which is stricter than the hash contract requires, so
        // a hash that ignored the type or the path would fail this test.
        Assert.AreNotEqual(cover1.GetHashCode(), cover2.GetHashCode());

        var cover3 = PublicationCover.Local(path);

        var cover4 = PublicationCover.Local(path);

        var cover5 = PublicationCover.Local(string.Empty);
        // Equal covers must give equal hashes, or lookups in dictionaries and sets would miss
        // them.
        Assert.AreEqual(cover3.GetHashCode(), cover4.GetHashCode());
        Assert.AreNotEqual(cover3.GetHashCode(), cover5.GetHashCode());


        var path1 = new Uri("https://covers.example/cover.jpg");
        var cover6 = PublicationCover.Remote(path1);
        Assert.AreNotEqual(cover1.GetHashCode(), cover6.GetHashCode());
        Assert.AreNotEqual(cover2.GetHashCode(), cover6.GetHashCode());

        var cover7 = PublicationCover.Remote(path1);

        var cover8 = PublicationCover.Remote(path1);

        var cover9 = PublicationCover.Remote(new Uri("https://covers.example/cover1.jpg"));
        Assert.AreEqual(cover7.GetHashCode(), cover8.GetHashCode());
        Assert.AreNotEqual(cover7.GetHashCode(), cover9.GetHashCode());
    }

    /// <summary>
    /// The == and != operators must follow the same value equality, and each pair is checked both
    /// ways so the two operators stay consistent with each other.
    /// </summary>
    [Test]
    public void Eq_Operators_Tests()
    {
        //Given
        var cover1 = PublicationCover.PlaceHolder;
        var path = "cover.jpg";
        var cover2 = PublicationCover.Local(path);
        Assert.IsTrue(cover1 != cover2);
        Assert.IsFalse(cover1 == cover2);

        var cover3 = PublicationCover.Local(path);

        var cover4 = PublicationCover.Local(path);

        var cover5 = PublicationCover.Local(string.Empty);
        Assert.IsTrue(cover3 == cover4);
        Assert.IsFalse(cover3 != cover4);

        Assert.IsFalse(cover3 == cover5);
        Assert.IsTrue(cover3 != cover5);


        var path1 = new Uri("https://covers.example/cover.jpg");
        var cover6 = PublicationCover.Remote(path1);
        Assert.IsFalse(cover1 == cover6);
        Assert.IsTrue(cover1 != cover6);
        Assert.IsFalse(cover2 == cover6);
        Assert.IsTrue(cover2 != cover6);

        var cover7 = PublicationCover.Remote(path1);

        var cover8 = PublicationCover.Remote(path1);

        var cover9 = PublicationCover.Remote(new Uri("https://covers.example/cover1.jpg"));
        Assert.IsTrue(cover7 == cover8);
        Assert.IsFalse(cover7 != cover8);

        Assert.IsFalse(cover7 == cover9);
        Assert.IsTrue(cover7 != cover9);
    }
}
