/*
 * Tests how GetUrlParams turns each kind of CatalogueRedirect into a query string. A null redirect
 * throws. A main page redirect, or a book page with no ids, gives an empty string with no "?". A
 * book page lists only the ids that are present. A URL address redirect percent-encodes the whole
 * URL into one redirect parameter.
 */
using Ralmetra.Catalogue;
using NUnit.Framework;
using Optional;
using System;

namespace Ralmetra.Tests.Catalogue
{
    [TestFixture]
    public class CatalogueRedirectExtensionsTests
    {
        [Test]
        public void GetUrlParams_ThrowsArgumentNullException_WhenGivenNullRedirect()
        {
            // The cast gives the null literal the CatalogueRedirect type for the call.
            Assert.Throws<ArgumentNullException>(() => CatalogueRedirectExtensions.GetUrlParams((CatalogueRedirect)null));
        }

        [Test]
        public void GetUrlParams_ReturnsEmptyUrlParams_WhenGivenBookPageActionWithNoRemoteIds()
        {
            CatalogueRedirect redirect =
                CatalogueRedirect.BookPage((ebookRemoteId: Option.None<long>(),
                    audiobookRemoteId: Option.None<long>()));

            string result = redirect.GetUrlParams();

            Assert.AreEqual(string.Empty, result);
        }

        /// <summary>
        /// When both ids are present, audiobookId comes before ebookId, so for 123 and 456 the
        /// result is "?audiobookId=456&amp;ebookId=123". A null id becomes None and is left out.
        /// </summary>
        [TestCase(123, null, "?ebookId=123")]
        [TestCase(123, 456, "?audiobookId=456&ebookId=123")]
        [TestCase(null, 456, "?audiobookId=456")]
        public void GetUrlParams_ReturnsUrlParamsWithRemoteIds_WhenGivenBookPageAction(
            long? ebookRemoteId,
            long? audiobookRemoteId,
            string expectedResult)
        {
            CatalogueRedirect redirect =
                CatalogueRedirect.BookPage((ebookRemoteId: ebookRemoteId.ToOption(),
                    audiobookRemoteId: audiobookRemoteId.ToOption()));

            string result = redirect.GetUrlParams();

            Assert.AreEqual(expectedResult, result);
        }

        [Test]
        public void GetUrlParams_ReturnsEmptyUrlParams_WhenGivenMainPageAction()
        {
            CatalogueRedirect redirect = CatalogueRedirect.MainPage();

            string result = redirect.GetUrlParams();

            Assert.AreEqual(string.Empty, result);
        }

        /// <summary>
        /// Every reserved character in the target is escaped, for example "/" becomes %2F, "," %2C,
        /// "?" %3F, "=" %3D, "&amp;" %26 and "+" %2B. An empty URL still gives "?redirect=", not an
        /// empty string.
        /// </summary>
        [TestCase("/test-publication,b123.html?appMode=true&os=iOS+15.0&sim=&theme=light&v=4",
            "?redirect=%2Ftest-publication%2Cb123.html%3FappMode%3Dtrue%26os%3DiOS%2B15.0%26sim%3D%26theme%3Dlight%26v%3D4")]
        [TestCase("", "?redirect=")]
        public void GetUrlParams_ReturnsUrlParamsWithRedirect_WhenGivenUrlAddressAction(string url,
            string expectedResult)
        {
            CatalogueRedirect redirect = CatalogueRedirect.UrlAddress(url);

            string result = redirect.GetUrlParams();

            Assert.AreEqual(expectedResult, result);
        }
    }
}
