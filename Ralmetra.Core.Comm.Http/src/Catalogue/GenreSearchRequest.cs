/*
 * Builds a genre search query whose filters are stored as named query arguments. Both constructors
 * default the category to Books before any caller sets it. Enum-typed filters are stored as their
 * integer values and cast back on read.
 */
using System;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// Values are sent as integers through Category, so Books goes out as 2.
    /// </summary>
    public enum CategoryFilter
    {
        /// <summary>
        /// Aplikacje
        /// </summary>
        Application = 1,

        Books = 2,

        Papers = 3,

        // Books and papers alike: no category asked for.
        Both = 0
    }



    public class GenreSearchRequest : AbstractCatalogueRequest
    {
        public const string GENRE_PATH = "genres2/";
        /// <summary>
        /// Set once when the type is initialised, joining the old root with the same literal as
        /// GENRE_PATH.
        /// </summary>
        protected static string CATALOGUE_GENRES_URL = OldCatalogueRootUrl + "genres2/";

        /// <summary>
        /// Lets subclasses aim the same query at another URL, still defaulting to Books.
        /// </summary>
        protected GenreSearchRequest(string host, string url)
            : base(host, url)
        {
            Category = Catalogue.CategoryFilter.Books;
        }

        public GenreSearchRequest(string host)
            : base(host, CATALOGUE_GENRES_URL)
        {
            Category = Catalogue.CategoryFilter.Books;
        }
     


        public CategoryFilter Category
        {
            // The stored int is cast back to the enum, so a number with no matching member comes
            // back as it is.
            get { return (CategoryFilter)GetQueryArg<Int32>(CATALOGUE_ARG_CATEGORY); }
            set { SetQueryArg(CATALOGUE_ARG_CATEGORY, (Int32)value); }
        }

        /// <summary>
        /// This is nullable, so a genre may be left out.
        /// </summary>
        public Int64? GenreId
        {
            get { return GetQueryArg<Int64?>(CATALOGUE_ARG_GENRE); }
            set { SetQueryArg(CATALOGUE_ARG_GENRE, value); }
        }

        public String Pattern
        {
            get { return GetQueryArg<String>(CATALOGUE_ARG_SEARCH); }
            set { SetQueryArg(CATALOGUE_ARG_SEARCH, value); }
        }

        public String LanLocale
        {
            get { return GetQueryArg<String>(CATALOGUE_ARG_LOCALE); }
            set { SetQueryArg(CATALOGUE_ARG_LOCALE, value); }
        }

        public String LanFilter
        {
            get { return GetQueryArg<String>(CATALOGUE_ARG_LAN_FILTER); }
            set { SetQueryArg(CATALOGUE_ARG_LAN_FILTER, value); }
        }

        public String UserName
        {
            get { return GetQueryArg<String>(CATALOGUE_ARG_LOGIN); }
            set { SetQueryArg(CATALOGUE_ARG_LOGIN, value); }
        }

        public FileFormat Formats
        {
            // FileFormat travels as its Int32 value.
            get { return (FileFormat)GetQueryArg<Int32>(CATALOGUE_ARG_FILE_TYPE); }
            set { SetQueryArg(CATALOGUE_ARG_FILE_TYPE, (Int32)value); }
        }

        public Boolean AllowHybrids
        {
            get { return GetQueryArg<Boolean>(CATALOGUE_ARG_HYBRID); }
            set { SetQueryArg(CATALOGUE_ARG_HYBRID, value); }
        }

        public Int64 DeviceId
        {
            get { return GetQueryArg<Int64>(CATALOGUE_ARG_DEVICE); }
            set { SetQueryArg(CATALOGUE_ARG_DEVICE, value); }
        }

        /// <summary>
        /// Left empty, so none of these arguments is checked here.
        /// </summary>
        protected override void ValidateQuery()
        {
        }

    }
}
