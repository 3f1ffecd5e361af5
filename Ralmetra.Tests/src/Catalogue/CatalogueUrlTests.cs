/*
 * Tests CatalogueUrl.AddParam on URLs built with FromUrl. With an empty base URL, the query is
 * returned unchanged, including a key with no value or no "=". A parameter with an empty key
 * before "=" throws FormatException. An empty query leaves the URL's existing QueryString as the
 * result.
 */
using Ralmetra.Catalogue;
using NUnit.Framework;
using System;

namespace Ralmetra.Tests.Catalogue
{
    [TestFixture]
    public class CatalogueUrlTests
    {
        [TestCase("", "abc=123&def=345", "abc=123&def=345")]
        [TestCase("", "abc=", "abc=")]
        [TestCase("", "abc", "abc")]
        public void AddParam_Should_Return_Expected_Value(string url, string queryToAdd, string expectedValue)
        {
            CatalogueUrl catalogueUrl = CatalogueUrl.FromUrl(url);
            
            string result = catalogueUrl.AddParam(queryToAdd);

            Assert.AreEqual(expectedValue, result);
        }

        /// <summary>
        /// Both cases have nothing before "=", so a missing key is rejected whether or not a value
        /// follows.
        /// </summary>
        [TestCase("=")]
        [TestCase("=123")]
        public void AddParam_Should_Exception_For_Query_In_Wrong_Format(string queryToAdd)
        {
            Assert.Throws<FormatException>(()
                => CatalogueUrl.FromUrl(string.Empty).AddParam(queryToAdd));
        }

        /// <summary>
        /// Adding an empty query must not change anything, so the result equals the URL's own query
        /// string.
        /// </summary>
        [Test]
        public void AddParam_Should_Return_Url_When_Query_To_Add_Is_Empty()
        {
            CatalogueUrl catalogueUrl = CatalogueUrl.FromUrl("/ebooki/?appMode=true");

            string result = catalogueUrl.AddParam(string.Empty);

            Assert.AreEqual(catalogueUrl.QueryString, result);
        }
    }
}
