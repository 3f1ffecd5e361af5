/*
 * Packs extra catalogue item fields into a wire layout that has no slots of its own for them, and
 * unpacks them again when reading. PointsToEarn and the bought flag ride inside Rating, Format and
 * the hybrid flag ride inside ReviewCount, and MinPriceAfterDiscount is put in front of GenreName
 * with a separator. ToStream packs the values into the real properties, lets the base write them,
 * then restores the plain values. The reader constructor lets the base read, reads the genre
 * string, then unpacks. Length packs and unpacks GenreName around measuring it, so reading Length
 * briefly changes the object's properties.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    /// <summary>
    ///     Use <see cref="New.DetailedItemNewResponse" /> instead
    /// </summary>
    [Obsolete("Replaced by Catalogue.New.DetailedItemNewResponse")]
    public class DetailedItemResponse : DetailedItemResponseOld, ICloneable
    {
        #region Fields

        /// <summary>
        /// Joins the minimum discounted price and the genre name into one string, with the price
        /// first.
        /// </summary>
        private const string SEPARATOR = "$%^";

        #endregion //Fields

        #region Properties

        public string GenreName { get; set; }

        public string MinPriceAfterDiscount { get; set; }

        public int PointsToEarn { get; set; }

        public bool IsAlreadyBought { get; set; }

        public FileFormat Format { get; set; }

        public bool IsHybrid { get; set; }

        public override uint Length
        {
            get
            {
                // The size is taken on the packed genre string, since that is the form ToStream
                // writes; everything else comes from base.Length.
                encodeGenreAndMinPrice();
                var result = base.Length + getStringLength(GenreName);
                decodeGenreAndMinPrice();
                return (uint) result;
            }

            protected set
            {
                base.Length = value;
            }
        }

        #endregion //Properties

        #region Ctor

        public DetailedItemResponse()
        {
        }

        /// <summary>
        /// The base reads its fields first, so GenreName is the next string after them; only then
        /// can decodeAll split the packed values.
        /// </summary>
        public DetailedItemResponse(BinaryReader reader) : base(reader)
        {
            GenreName = ReadString(reader);
            decodeAll();
        }

        private void decodeAll()
        {
            decodePoints();
            decodeGenreAndMinPrice();
        }

        /// <summary>
        /// Reverses the packing done in ToStream. A negative Rating means already bought, and
        /// int.MinValue stands for a bought item whose packed value was zero. The magnitude keeps
        /// the rating in its low byte and PointsToEarn in the bits above it. Example: rating 5 and
        /// 3 points pack to 5 + (3 &lt;&lt; 8) = 773, sent as -773 when bought; here -773 sets
        /// IsAlreadyBought, then 773 &gt;&gt; 8 = 3 points and 773 &amp; 255 = 5.
        /// </summary>
        private void decodePoints()
        {
            #region Rating

            if (Rating < 0)
            {
                IsAlreadyBought = true;
                if (Rating == int.MinValue)
                {
                    Rating = 0;
                }
                else
                {
                    Rating = (-1)*Rating;
                }
            }
            int ratingPlusPoints = Rating;

            // Values up to 255 carry no points, so Rating stays as it is and PointsToEarn keeps
            // its current value.
            if (ratingPlusPoints > 255)
            {
                PointsToEarn = (ratingPlusPoints >> 8) & 65535;
                Rating = ratingPlusPoints & 255;
            }

            #endregion //Rating

            #region ReviewCount

            // Same scheme for ReviewCount: a negative value sets IsHybrid, the low 16 bits are the
            // count and the bits above are the Format value. Example: 12 reviews with a format
            // value of 2 pack to 12 + (2 << 16) = 131084, which splits back to Format 2 and count
            // 12.
            if (ReviewCount < 0)
            {
                IsHybrid = true;
                if (ReviewCount == int.MinValue)
                {
                    ReviewCount = 0;
                }
                else
                {
                    ReviewCount = (-1)*ReviewCount;
                }
            }
            int reviewCountPlusFormat = ReviewCount;

            if (reviewCountPlusFormat > 65535)
            {
                Format = (FileFormat) (reviewCountPlusFormat >> 16);
                ReviewCount = (reviewCountPlusFormat) & 65535;
            }

            #endregion //ReviewCount
        }


        /// <summary>
        /// Splits a packed GenreName into MinPriceAfterDiscount (before the separator) and the
        /// genre (after it). A name without the separator is left untouched, so an unpacked name
        /// passes through unchanged. Example: 9.99$%^Crime gives price 9.99 and genre Crime;
        /// nothing after the separator gives an empty genre.
        /// </summary>
        private void decodeGenreAndMinPrice()
        {
            if (string.IsNullOrEmpty(GenreName))
            {
                return;
            }

            if (!GenreName.Contains(SEPARATOR))
            {
                return;
            }

            var splitted = GenreName.Split(new[] {SEPARATOR}, StringSplitOptions.None);

            if (splitted.Length == 0)
            {
                MinPriceAfterDiscount = null;
                GenreName = null;
                return;
            }
            MinPriceAfterDiscount = splitted[0];
            if (splitted.Length > 1)
            {
                GenreName = splitted[1];
            }
            else
            {
                GenreName = null;
            }
        }

        /// <summary>
        /// Copies every property of orig one by one, including the unpacked extras; Clone relies on
        /// this.
        /// </summary>
        protected DetailedItemResponse(DetailedItemResponse orig)
        {
            Author = orig.Author;
            CategoryId = orig.CategoryId;
            ContentProvider = orig.ContentProvider;
            CoverUrl = orig.CoverUrl;
            Currency = orig.Currency;
            Description = orig.Description;
            GenreId = orig.GenreId;
            GenreName = orig.GenreName;
            Id = orig.Id;
            Price = orig.Price;
            ProtocolVersion = orig.ProtocolVersion;
            PublishDate = orig.PublishDate;
            Publisher = orig.Publisher;
            Rating = orig.Rating;
            ReviewCount = orig.ReviewCount;
            Title = orig.Title;
            Type = orig.Type;
            Version = orig.Version;
            Format = orig.Format;
            IsAlreadyBought = orig.IsAlreadyBought;
            IsHybrid = orig.IsHybrid;
            MinPriceAfterDiscount = orig.MinPriceAfterDiscount;
            PointsToEarn = orig.PointsToEarn;
        }

        #endregion //Ctor

        #region Methods

        /// <summary>
        /// Keeps the unpacked values in locals, lets base.ToStream write the packed ones, then puts
        /// the locals back, so the object reads the same after the call as before it.
        /// </summary>
        public override void ToStream(BinaryWriter writer)
        {
            // encoding into format and pointsToEarn
            int rating = Rating;
            int reviewCount = ReviewCount;
            string genreName = GenreName;
            Rating += PointsToEarn << 8;

            if (IsAlreadyBought)
            {
                if (Rating > 0)
                {
                    Rating = -1*Rating;
                }
                else
                {
                    // A bought item whose packed rating is zero cannot be shown by negation, so
                    // int.MinValue marks it; decodePoints turns that back into 0.
                    Rating = int.MinValue;
                }
            }

            ReviewCount += ((int) Format << 16);

            if (IsHybrid)
            {
                if (ReviewCount > 0)
                {
                    ReviewCount = -1*ReviewCount;
                }
                else
                {
                    // Same zero case for a hybrid item, undone by decodePoints.
                    ReviewCount = int.MinValue;
                }
            }

            base.ToStream(writer);
            Rating = rating;
            ReviewCount = reviewCount;

            // The genre string goes after the base fields, matching the order in which the reader
            // constructor reads them.
            encodeGenreAndMinPrice();
            writeString(writer, GenreName);
            GenreName = genreName;

            writer.Flush();
        }

        /// <summary>
        /// Does nothing when both parts are empty. Otherwise it first strips any packed prefix
        /// already on GenreName through decodeGenreAndMinPrice, saving and restoring
        /// MinPriceAfterDiscount around that call so the decode cannot overwrite it. It then builds
        /// price, separator and genre. This keeps repeated calls, such as the ones from Length,
        /// from packing twice.
        /// </summary>
        private void encodeGenreAndMinPrice()
        {
            if (string.IsNullOrEmpty(MinPriceAfterDiscount) && string.IsNullOrEmpty(GenreName))
            {
                return;
            }
            string minPriceAfterDiscount = MinPriceAfterDiscount;
            decodeGenreAndMinPrice();
            MinPriceAfterDiscount = minPriceAfterDiscount;

            GenreName = string.Format("{0}{1}{2}", MinPriceAfterDiscount, SEPARATOR, GenreName);
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            return new DetailedItemResponse(this);
        }

        #endregion //ICloneable Members

        #endregion //Methods
    }
}
