/*
 * Checks how BookmarkItemModel splits a bookmark name into Title and LocationInPublication, and
 * that it refuses a null bookmark. Each case builds a mocked bookmark whose publication is a
 * mocked ebook, so only the name changes between cases.
 */
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Viewer.Toc;
using NUnit.Framework;
using Moq;
using Optional;

namespace Ralmetra.Tests.Viewer.Toc
{
    [TestFixture]
    public class BookmarkItemModelTests
    {
        /// <summary>
        /// The expected titles show the trailing number leaving the title and line breaks reading
        /// as spaces. In the last case the newline plus the space leave one trailing space and no
        /// number.
        /// </summary>
        [TestCase("Bookmark title 27", "Bookmark title")]
        [TestCase("Bookmark\ntitle 27", "Bookmark title")]
        [TestCase("Bookmark\rtitle 27", "Bookmark title")]
        [TestCase("Bookmark title\n ", "Bookmark title ")]
        public void Bookmark_WhenIsEbook_Title_ProperlyFormated(string name, string expectedResult)
        {
            var sut = new BookmarkItemModel(
                CreatePublicationMock(name).Object
            );
            
            Assert.AreEqual(
                    expectedResult,
                    sut.Title
            );
        }
        
        /// <summary>
        /// The same names give the page part: "Bookmark title 27" becomes "S.27 - ", while a name
        /// that ends in whitespace leaves the page empty, as in "S. - ".
        /// </summary>
        [TestCase("Bookmark title 27", "S.27 - ")]
        [TestCase("Bookmark\ntitle 27", "S.27 - ")]
        [TestCase("Bookmark\rtitle 27", "S.27 - ")]
        [TestCase("Bookmark title\n ", "S. - ")]
        public void Bookmark_WhenIsEbook_PageNumber_ProperlyFormated(string name, string expectedResult)
        {
            var sut = new BookmarkItemModel(
               CreatePublicationMock(name).Object
            );

            Assert.AreEqual(
                expectedResult,
                sut.LocationInPublication
            );
        }
        
        [Test]
        public void Bookmark_ThrowsArgumentNullException_WhenBookmarkIsNull()
        {
            Assert.Throws<ArgumentNullException>(() =>
            {
                // The null-forgiving operator only silences the nullable warning, so null really
                // reaches the constructor.
                var _ = new BookmarkItemModel(null!);
            });
        }

       
        private static Mock<IBookmark> CreatePublicationMock(string name)
        {
            var publicationMock = new Mock<IEbook>();
            publicationMock.SetupGet(x => x.LocalId).Returns(It.IsAny<Guid>());
            publicationMock.SetupGet(x => x.IsEbook).Returns(true);

            var bookmarkMock = new Mock<IBookmark>();
            bookmarkMock.SetupGet(x => x.LocalId).Returns(It.IsAny<Guid>());
            bookmarkMock.SetupGet(x => x.CreatedDate).Returns(It.IsAny<DateTimeOffset>());
            bookmarkMock.SetupGet(x => x.TextStart).Returns(It.IsAny<long>());
            bookmarkMock.SetupGet(x => x.Publication).Returns(publicationMock.Object);
            // Name is an Option, and wrapping it with Some gives the model a present name to
            // format.
            bookmarkMock.SetupGet(x => x.Name).Returns(name.Some());
            return bookmarkMock;
        }
    }
}
