using System;
using System.Text;
using System.IO;

namespace SharpPdb
{
    /// <summary>
    /// Fixed-layout file header: a 32-byte name followed by big-endian numeric fields, two
    /// four-char codes and a final uint.
    /// </summary>
    public class PdbHeader
    {
        readonly byte[] m_name;
        ushort m_attributes;
        ushort m_version;
        uint m_creationDate;
        uint m_modificationDate;
        uint m_lastBackupDate;
        uint m_modificationNumber;
        uint m_appInfoId;
        uint m_sortInfoId;
        char[] m_type;
        char[] m_creator;
        uint m_uniqueIdSeed;
        uint m_lastRecordIdPlusOne;

        public PdbHeader()
        {
            m_name = new byte[32];
        }

        /// <summary>
        /// Gets or sets the unique id seed.
        /// </summary>
        /// <value>The unique id seed.</value>
        [System.CLSCompliant(false)]
        public uint UniqueIdSeed
        {
            get
            {
                return m_uniqueIdSeed;
            }

            set
            {
                m_uniqueIdSeed = value;
            }
        }

        /// <summary>
        /// Gets or sets the creator.
        /// </summary>
        /// <value>The creator.</value>
        public string Creator
        {
            get
            {
                // Throws if neither Unserialize nor the setter has run, because m_creator starts
                // as null.
                return new String(m_creator);
            }
            set
            {
                // Shorter values are padded with zero chars, so exactly four chars are written and
                // later header fields keep their offsets.
                if (value.Length > 4)
                    throw new System.ApplicationException("String too long - can only be up to 4 chars");

                m_creator = value.PadRight(4, '\0').ToCharArray();
            }
        }

        /// <summary>
        /// Gets or sets the PDB type.
        /// </summary>
        /// <value>The PDB type.</value>
        public string PDBType
        {
            get
            {
                return new string(m_type);
            }
            set
            {
                // Same length rule as Creator, where anything under four chars is also padded with
                // zero chars.
                if (value.Length > 4)
                    throw new System.ApplicationException("String too long - can only be up to 4 chars");

                m_type = value.PadRight(4, '\0').ToCharArray();
            }
        }

        /// <summary>
        /// Gets or sets the sort info id.
        /// </summary>
        /// <value>The sort info id.</value>
        [System.CLSCompliant(false)]
        public uint SortInfoId
        {
            get
            {
                return m_sortInfoId;
            }

            set
            {
                m_sortInfoId = value;
            }
        }

        /// <summary>
        /// Gets or sets the app info id.
        /// </summary>
        /// <value>The app info id.</value>
        [System.CLSCompliant(false)]
        public uint AppInfoId
        {
            get
            {
                return m_appInfoId;
            }

            set
            {
                m_appInfoId = value;
            }
        }

        /// <summary>
        /// Gets and sets the modification date as a DateTime object.
        /// </summary>
        /// <value>The modification date.</value>
        public DateTime ModificationDate
        {
            get
            {
                // Read as seconds since the 1970 epoch.
                return HelperUtilities.UInt32ToDateTime(m_modificationDate);
            }
            set
            {
                m_modificationDate = HelperUtilities.DateTimeToUInt32(value);
            }
        }

        /// <summary>
        /// Gets and sets the last backup date as a DateTime object.
        /// </summary>
        /// <value>The last backup date.</value>
        public DateTime LastBackupDate
        {
            get
            {
                return HelperUtilities.UInt32ToDateTime(m_lastBackupDate);
            }
            set
            {
                m_lastBackupDate = HelperUtilities.DateTimeToUInt32(value);
            }
        }

        /// <summary>
        /// Gets and sets the creation date.
        /// </summary>
        /// <value>The creation date.</value>
        public DateTime CreationDate
        {
            get
            {
                return HelperUtilities.UInt32ToDateTime(m_creationDate);
            }
            set
            {
                m_creationDate = HelperUtilities.DateTimeToUInt32(value);
            }
        }

        /// <summary>
        /// Gets or sets the modification number, which is increased whenever a
        /// change is made to the database.
        /// </summary>
        /// <value>The modification number.</value>
        [System.CLSCompliant(false)]
        public uint ModificationNumber
        {
            get
            {
                return m_modificationNumber;
            }

            set
            {
                m_modificationNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        [System.CLSCompliant(false)]
        public ushort Version
        {
            get
            {
                return m_version;
            }

            set
            {
                m_version = value;
            }
        }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        [System.CLSCompliant(false)]
        public ushort Attributes
        {
            get
            {
                return m_attributes;
            }

            set
            {
                m_attributes = value;
            }
        }

        /// <summary>
        /// Gets or sets the last record id plus one.
        /// </summary>
        /// <value>The last record id plus one.</value>
        public uint LastRecordIdPlusOne
        {
            get
            {
                return m_lastRecordIdPlusOne;
            }
            set
            {
                m_lastRecordIdPlusOne = value;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                string rawName = System.Text.Encoding.UTF8.GetString(m_name);
                // IndexOf returns -1 when all 32 bytes are non-zero, and Substring then throws.
                return rawName.Substring(0, rawName.IndexOf('\0'));
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                byte[] arr = System.Text.Encoding.UTF8.GetBytes(value);

                // 31 bytes at most, so at least one zero byte remains to terminate the name in the
                // 32-byte field.
                if (arr.Length > 31)
                    throw new System.ApplicationException("Maximum length is 31");

                // Clearing first keeps the old name's tail from showing after a shorter new one.
                Array.Clear(this.m_name, 0, this.m_name.Length);
                Array.Copy(arr, this.m_name, arr.Length);
            }
        }

        /// <summary>
        /// Unserializes the PDB header from the specified reader.
        /// </summary>
        /// <param name="br">The reader to read from.</param>
        public void Unserialize(BinaryReader br)
        {
            byte[] d = br.ReadBytes(32);
            // ReadBytes may return fewer than 32 bytes at end of stream; the copy then fills only
            // part of the name.
            Array.Copy(d, m_name, d.Length);

            m_attributes = HelperUtilities.ReadUInt16(br);
            m_version = HelperUtilities.ReadUInt16(br);

            m_creationDate = HelperUtilities.ReadUInt32(br);
            m_modificationDate = HelperUtilities.ReadUInt32(br);
            m_lastBackupDate = HelperUtilities.ReadUInt32(br);
            m_modificationNumber = HelperUtilities.ReadUInt32(br);

            m_appInfoId = HelperUtilities.ReadUInt32(br);
            m_sortInfoId = HelperUtilities.ReadUInt32(br);

            // ReadChars decodes with the reader's UTF-8 default, so four chars map to four bytes
            // only for single-byte characters.
            m_type = br.ReadChars(4);
            m_creator = br.ReadChars(4);

            m_lastRecordIdPlusOne = HelperUtilities.ReadUInt32(br);
        }

        /// <summary>
        /// Serializes the PDB header to the specified writer.
        /// </summary>
        /// <param name="bw">The writer to write to.</param>
        internal void Serialize(BinaryWriter bw)
        {
            // Write order must mirror Unserialize exactly, because the fields are positional.
            bw.Write(m_name);

            bw.Write(HelperUtilities.GetBytes(m_attributes));
            bw.Write(HelperUtilities.GetBytes(m_version));

            bw.Write(HelperUtilities.GetBytes(m_creationDate));
            bw.Write(HelperUtilities.GetBytes(m_modificationDate));
            bw.Write(HelperUtilities.GetBytes(m_lastBackupDate));
            bw.Write(HelperUtilities.GetBytes(m_modificationNumber));

            bw.Write(HelperUtilities.GetBytes(m_appInfoId));
            bw.Write(HelperUtilities.GetBytes(m_sortInfoId));

            // Writing a char array encodes it with the writer's encoding, so the byte count
            // depends on the characters.
            bw.Write(m_type);
            bw.Write(m_creator);

            bw.Write(HelperUtilities.GetBytes(m_lastRecordIdPlusOne));
        }
    }
}
