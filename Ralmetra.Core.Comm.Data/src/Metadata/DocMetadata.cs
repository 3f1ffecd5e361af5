/*
 * Document metadata: a list of item records after the header, with Length kept as a running sum of
 * the items' lengths. Items can be added by hand through addItem, which also raises ItemCount.
 * They can also be read from a stream, where the header's item count drives the loop.
 */
using System.Collections.Generic;
using System.IO;
using Protocol_5 =  Ralmetra.Core.Comm.Data.Deprecated.Version_5.Metadata;

namespace Ralmetra.Core.Comm.Data.Metadata
{
    public class DocMetadata : AbstractMetadata
    {
        protected List<AbstractItemData> items = new List<AbstractItemData>();
        protected int len = 0;

        /// <summary>
        /// Starts true through its initializer, which runs before the base constructor reads the
        /// stream. While readSubclassData loops up to ItemCount, addItem therefore does not raise
        /// ItemCount; otherwise the loop bound would grow with every item. Each constructor body
        /// sets it to false afterwards.
        /// </summary>
        private bool disableItemCountInc = true;

        public virtual AbstractItemData[] Items
        {
            get { return items.ToArray(); }
        }

        public override int Length
        {
            get { return base.Length + len; }
        }

        /// <summary>
        /// DocMetadata constructor
        /// </summary>
        public DocMetadata()
        {
            MetaType = 0;
            disableItemCountInc = false;
        }

        /// <summary>
        /// Without an explicit protocol version 2 is used, which is below the hash-check version,
        /// so file items are read with the version-5 layouts.
        /// </summary>
        internal DocMetadata(BinaryReader reader) : this(reader, 2) { }

        internal DocMetadata(BinaryReader reader, int protocolVer) : base(reader, protocolVer)
        {
            MetaType = 0;
            disableItemCountInc = false;
        }
        /// <summary>
        /// Add item
        /// </summary>
        /// <param name="meta"></param>
        public virtual void addItem(AbstractItemData meta)
        {
            items.Add(meta);
            // len is summed only here, so it reflects each item's Length at the moment it was
            // added.
            len += meta.Length;

            if (!disableItemCountInc)
            {
                ItemCount++;
            }
        }

        public virtual void addItemsRange(AbstractItemData[] meta)
        {
            foreach (var item in meta)
            {
                addItem(item);
            }
        }

        protected override void readSubclassData(BinaryReader reader)
        {
            for (int i = 0; i < ItemCount; i++)
            {
                AbstractItemData m = AbstractItemData.Read(reader, protocolVersion);
                addItem(m);
            }
        }

        protected override void writeSubclassData(BinaryWriter writer)
        {
            foreach (var i in items)
            {
                // PluginFileMetadata derives from FileMetadata, so it falls into this first
                // branch, and its overriding toStream writes the plugin fields too.
                if (i is FileMetadata)
                {
                    (i as FileMetadata).toStream(writer);
                }
                else if (i is Protocol_5.FileMetadata)
                {
                    (i as Protocol_5.FileMetadata).toStream(writer);
                }
                else if (i is ScriptData)
                {
                    (i as ScriptData).toStream(writer);

                }
                else if (i is UrlContentRef)
                {
                    (i as UrlContentRef).ToStream(writer);
                }
            }
        }
    }
}
