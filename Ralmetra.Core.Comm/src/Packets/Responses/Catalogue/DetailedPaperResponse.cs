/*
 * Extends the detailed item layout with a periodical's issue and subscription data. After the
 * inherited fields, ToStream writes the overall description, the issue name, the subscribed-issues
 * counter, the distance to the newest version and a counted list of subscription offers; the
 * reader constructor reads them in the same order. Offers that earn points are
 * SubscriptionPointsData and are marked on the wire by a negated id, which also decides whether
 * two more fields follow. Length adds these bytes to the inherited size and must stay in step with
 * ToStream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    /// <summary>
    ///     Use <see cref="New.DetailedPaperNewResponse" /> instead
    /// </summary>
    [Obsolete("Replaced by Catalogue.New.DetailedPaperNewResponse")]
    public class DetailedPaperResponse : DetailedItemResponse
    {
        #region Properties

        /// <summary>
        /// Offers are only ever added here, never removed; SubscriptionFees hands out a copy of the
        /// list as an array.
        /// </summary>
        private readonly List<SubscriptionData> subs = new List<SubscriptionData>();

        public SubscriptionData[] SubscriptionFees
        {
            get
            {
                return subs.ToArray();
            }
        }

        public int SubscriptionCount
        {
            get
            {
                return subs.Count;
            }
        }

        public string OverallDescription { get; set; }

        public string IssueName { get; set; }

        /// <summary>
        /// int.MinValue means no subscription at all; any other negative value counts as a
        /// subscription that is not valid, per HasSubscription and HasValidSubscription.
        /// </summary>
        public int SubscribedIssuesLeft { get; set; }

        public int TillMostRecentVersion { get; set; }

        public bool HasSubscription
        {
            get
            {
                return SubscribedIssuesLeft != int.MinValue;
            }
        }

        public bool HasValidSubscription
        {
            get
            {
                return SubscribedIssuesLeft >= 0;
            }
        }

        /// <summary>
        /// Example: Version 10 with TillMostRecentVersion 3 gives 13.
        /// </summary>
        public long MostRecentVersion
        {
            get
            {
                return Version + TillMostRecentVersion;
            }
        }

        /// <summary>
        /// Gives -1 when there is no subscription, otherwise the version after the last subscribed
        /// one. Example: Version 10 with 2 issues left gives 13.
        /// </summary>
        public long FirstVersionToBuy
        {
            get
            {
                return SubscribedIssuesLeft == int.MinValue ? -1 : Version + SubscribedIssuesLeft + 1;
            }
        }

        public override uint Length
        {
            get
            {
                // The 12 bytes cover SubscribedIssuesLeft, TillMostRecentVersion and the offer
                // count, each an Int32.
                var length = base.Length + 12;
                length += (uint) getStringLength(OverallDescription);
                length += (uint) getStringLength(IssueName);

                // subs length
                foreach (var sub in subs)
                {
                    length += (uint) getSubDataLength(sub);
                }

                return length;
            }

            // The setter ignores its value; the size is always computed from the current fields.
            protected set
            {
            }
        }

        #endregion

        #region Methods

        public void addSubscription(SubscriptionData data)
        {
            subs.Add(data);
        }

        public void addSubscriptionRange(List<SubscriptionData> data)
        {
            subs.AddRange(data);
        }

        #endregion

        #region Ctor

        public DetailedPaperResponse()
        {
            Type = 0x80a;
        }

        /// <summary>
        /// Copies the shared item fields; Type keeps the value set by the parameterless
        /// constructor, not the source's.
        /// </summary>
        public DetailedPaperResponse(DetailedItemResponseOld item) : this()
        {
            Author = item.Author;
            CategoryId = item.CategoryId;
            ContentProvider = item.ContentProvider;
            CoverUrl = item.CoverUrl;
            Currency = item.Currency;
            Description = item.Description;
            GenreId = item.GenreId;
            Id = item.Id;
            Price = item.Price;
            PublishDate = item.PublishDate;
            Publisher = item.Publisher;
            Rating = item.Rating;
            ReviewCount = item.ReviewCount;
            Title = item.Title;
            Version = item.Version;
        }

        /// <summary>
        /// The older type has no GenreName, so it is copied here on top of the shared fields.
        /// </summary>
        public DetailedPaperResponse(DetailedItemResponse item) : this((DetailedItemResponseOld) item)
        {
            GenreName = item.GenreName;
        }

        /// <summary>
        /// Reads after the inherited fields, including the packed genre, in the same order ToStream
        /// writes.
        /// </summary>
        public DetailedPaperResponse(BinaryReader reader) : base(reader)
        {
            OverallDescription = ReadString(reader);
            IssueName = ReadString(reader);
            SubscribedIssuesLeft = reader.ReadInt32();
            TillMostRecentVersion = reader.ReadInt32();

            // subs read
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var id = reader.ReadInt64();

                Boolean isPointsFlag = false;
                // A negative id flags a points offer and is stored as its absolute value. Example:
                // -42 becomes id 42, and PointsToEarn and MinPrice are read after the price.
                if (id < 0)
                {
                    id = (-1)*id;
                    isPointsFlag = true;
                }

                var data = isPointsFlag ? new SubscriptionPointsData() : new SubscriptionData();

                data.Id = id;
                data.NumberOfMonths = reader.ReadInt32();
                data.NumberOfIssues = reader.ReadInt32();
                data.Price = ReadString(reader);

                if (isPointsFlag)
                {
                    ((SubscriptionPointsData) data).PointsToEarn = reader.ReadInt32();
                    ((SubscriptionPointsData) data).MinPrice = ReadString(reader);
                }

                subs.Add(data);
            }
        }

        public override void ToStream(BinaryWriter writer)
        {
            // write header
            base.ToStream(writer);

            //write
            writeString(writer, OverallDescription);
            writeString(writer, IssueName);
            writer.Write(SubscribedIssuesLeft);
            writer.Write(TillMostRecentVersion);
            writer.Write(SubscriptionCount);
            foreach (var item in subs)
            {
                // Points offers get their id negated so the reader knows that two more fields
                // follow.
                var idWithPointsFlag = item.Id;

                Boolean isPointsFlag = item is SubscriptionPointsData;
                if (isPointsFlag)
                {
                    idWithPointsFlag = (-1)*idWithPointsFlag;
                }

                writer.Write(idWithPointsFlag);
                writer.Write(item.NumberOfMonths);
                writer.Write(item.NumberOfIssues);
                writeString(writer, item.Price);

                // The sign just written decides whether the points fields follow, mirroring the
                // reader's check.
                if (idWithPointsFlag < 0)
                {
                    writer.Write(((SubscriptionPointsData) item).PointsToEarn);
                    writeString(writer, ((SubscriptionPointsData) item).MinPrice);
                }
            }

            writer.Flush();
        }

        #region Auxiliary methods

        /// <summary>
        /// Size of one offer as ToStream writes it: the fixed part, the price string and, for
        /// points offers, a 4-byte PointsToEarn plus the MinPrice string.
        /// </summary>
        protected int getSubDataLength(SubscriptionData data)
        {
            int length = 16; // id + numberOfMonths + numberOfIssues

            length += getStringLength(data.Price);

            if (data is SubscriptionPointsData)
            {
                length += 4 + getStringLength(((SubscriptionPointsData) data).MinPrice);
            }

            return length;
        }

        #endregion //Auxiliary methods

        #region ICloneable Members

        /// <summary>
        /// Clones the item part through the base, then copies the paper fields and the offers. The
        /// new list holds the same SubscriptionData objects, not copies of them.
        /// </summary>
        public override object Clone()
        {
            var ret = new DetailedPaperResponse((DetailedItemResponse) base.Clone())
            {
                OverallDescription = OverallDescription,
                IssueName = IssueName,
                SubscribedIssuesLeft = SubscribedIssuesLeft,
                TillMostRecentVersion = TillMostRecentVersion
            };
            ret.subs.AddRange(subs);
            return ret;
        }

        #endregion //ICloneable Members

        #endregion //Ctor
    }
}
