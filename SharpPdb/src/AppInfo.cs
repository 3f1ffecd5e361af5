/*
 * Holds four application info values behind plain get/set properties, with no checks on what is
 * stored. Unserialize and Serialize have empty bodies, so they move no bytes and leave the
 * reader's or writer's position where it was.
 */
using System.IO;

namespace SharpPdb
{
    public class AppInfo
    {
        byte m_padding;
        byte m_lastUniqueId;
        byte[] m_categoryLabels;
        ushort m_renamedCategories;

        public byte Padding
        {
            get
            {
                return m_padding;
            }

            set
            {
                m_padding = value;
            }
        }

        public byte LastUniqueId
        {
            get
            {
                return m_lastUniqueId;
            }

            set
            {
                m_lastUniqueId = value;
            }
        }

        /// <summary>
        /// Get and set pass the array reference itself, so changes a caller makes through it show
        /// up here and in every other holder of that array.
        /// </summary>
        public byte[] CategoryLabels
        {
            get
            {
                return m_categoryLabels;
            }

            set
            {
                m_categoryLabels = value;
            }
        }

        [System.CLSCompliant(false)]
        public ushort RenamedCategories
        {
            get
            {
                return m_renamedCategories;
            }

            set
            {
                m_renamedCategories = value;
            }
        }

        public void Unserialize(BinaryReader br)
        {
        }

        internal void Serialize(object br)
        {
        }
    }
}
