/*
 * Wraps a serializable key-value map in typed properties for a banner image: its URL, width,
 * height, target URL and target book id. Each value sits under a fixed numeric key. The reader
 * constructor fills the map from the stream.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Data;

namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management
{
    // A class that encapsulates dictionary data to update banner images
    public class BannerImageData : SerializableMap
    {
        public BannerImageData()
        {

        }

        public BannerImageData(BinaryReader br)
        {
            DeserializeDictionary(br);
        }

        public String ImageUrl
        {
            get { return GetString((ushort)1024); }
            set { PutString((ushort)1024, value); }
        }

        public int ImageWidth
        {
            // A missing width or height reads as 0.
            get { return GetInt((ushort)1049, 0); }
            set { PutInt((ushort)1049, value); }
        }

        public int ImageHeight
        {
            get { return GetInt((ushort)1050, 0); }
            set { PutInt((ushort)1050, value); }
        }

        public String TargetUrl
        {
            get { return GetString((ushort)1054); }
            set { PutString((ushort)1054, value); }
        }

        public long? TargetBookId
        {
            get
            {
                // A stored -1 means no book: a missing key or a stored -1 reads back as null, and
                // assigning null writes -1.
                long val = GetLong((ushort)1053, -1);
                if (val == -1)
                    return null;

                return val;
            }

            set
            {
                long intVal = (value == null) ? -1 : (long) value;
                PutLong((ushort)1053, intVal);
            }
        }
    }
}
