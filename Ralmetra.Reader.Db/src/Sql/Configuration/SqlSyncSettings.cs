/*
 * Keeps synchronization switches as rows of the Sync_Settings key-value table, one row per key
 * constant. Each row is read once into a nullable backing field and then served from that field.
 * Setters write the row through the base class before updating the cache. The lazy-download flags,
 * the GSM auto-sync flag and the GSM download mode pass a fallback value to the lookup, while the
 * other switches use the single-argument form. Each query format substitutes a key into '{0}' and
 * binds the value as :val, and an insert format of the same shape is supplied as well.
 */
using Ralmetra.Reader.Db.Configuration;

namespace Ralmetra.Reader.Db.Sql.Configuration
{
    class SqlSyncSettings : AAutoFillSettingsDb, ISyncSettings 
    {
        /// <summary>
        /// These constants are the literal key strings stored in the key column. Renaming one
        /// points its property at a different row.
        /// </summary>
        internal const string SYNC_DATE_KEY_FACE = "face";
        internal const string SYNC_DATE_KEY_SHELVES = "shelves";
        internal const string SYNC_DATE_KEY_NOTES = "notes";
        internal const string SYNC_DATE_KEY_TIME = "time";
        internal const string SYNC_DATE_KEY_META = "meta";
        internal const string SYNC_DATE_KEY_TRASH = "trash";
        internal const string SYNC_AUTO = "auto";
        internal const string SYNC_AUTO_GSM_KEY = "auto-gsm";
        internal const string GSM_DOWNLOAD_KEY = "gsm-download";
        internal const string SYNC_LAZY_EPUB_DOWNLOAD = "lazy-epub";
        internal const string SYNC_LAZY_MOBI_DOWNLOAD = "lazy-mobi";
        internal const string SYNC_LAZY_PDF_DOWNLOAD = "lazy-pdf";
        internal const string SYNC_LAZY_AUDIO_DOWNLOAD = "lazy-audio";
        
        internal SqlSyncSettings() { }

        /// <summary>
        /// A null value means the row has not been read yet. After the first get or set, the cached
        /// value is used without querying again.
        /// </summary>
        private bool? face;
        public bool SyncFacebook
        {
            get
            {
                if (face == null)
                {
                    face = getProperty<bool>(SYNC_DATE_KEY_FACE);
                }
                return face.Value;
            }
            set
            {
                // The database is updated first, so if updateProperty throws, the cache keeps its
                // earlier state.
                updateProperty<bool>(SYNC_DATE_KEY_FACE, value, false);
                face = value;
            }
        }

        private bool? shelves;
        public bool SyncShelves
        {
            get
            {
                if (shelves == null)
                {
                    shelves = getProperty<bool>(SYNC_DATE_KEY_SHELVES);
                }
                return shelves.Value;
            }
            set
            {
                updateProperty<bool>(SYNC_DATE_KEY_SHELVES, value, false);
                shelves = value;
            }
        }

        private bool? meta;
        public bool SyncDocumentsMeta
        {
            get
            {
                if (meta == null)
                {
                    meta = getProperty<bool>(SYNC_DATE_KEY_META);
                }
                return meta.Value;
            }
            set
            {
                updateProperty<bool>(SYNC_DATE_KEY_META, value, false);
                meta = value;
            }
        }

        private bool? timings;
        public bool SyncTimeData
        {
            get
            {
                if (timings == null)
                {
                    timings = getProperty<bool>(SYNC_DATE_KEY_TIME);
                }
                return timings.Value;
            }
            set
            {
                updateProperty<bool>(SYNC_DATE_KEY_TIME, value, false);
                timings = value;
            }
        }

        private bool? auto;
        public bool SyncAuto
        {
            get
            {
                if(auto == null)
                {
                    auto = getProperty<bool>(SYNC_AUTO);
                }
                return auto.Value;
            }
            set
            { 
                updateProperty<bool>(SYNC_AUTO, value,false);
                auto = value;
            }
        }

        private bool? lazyEpub;
        public bool LazyEpubDownload
        {
            get
            {
                if (lazyEpub == null)
                {
                    // The lookup passes true as the fallback argument, unlike the switches above,
                    // which pass none.
                    lazyEpub = getProperty<bool>(SYNC_LAZY_EPUB_DOWNLOAD,true);
                }
                return lazyEpub.Value;
            }
            set
            {
                updateProperty<bool>(SYNC_LAZY_EPUB_DOWNLOAD, value, false);
                lazyEpub = value;
            }
        }

        private bool? lazyMobi;
        public bool LazyMobiDownload
        {
            get
            {
                if (lazyMobi == null)
                {
                    lazyMobi = getProperty<bool>(SYNC_LAZY_MOBI_DOWNLOAD, true);
                }
                return lazyMobi.Value;
            }
            set
            {
                updateProperty<bool>(SYNC_LAZY_MOBI_DOWNLOAD, value, false);
                lazyMobi = value;
            }
        }

        private bool? lazyPdf;
        public bool LazyPdfDownload
        {
            get
            {
                if (lazyPdf == null)
                {
                    lazyPdf = getProperty<bool>(SYNC_LAZY_PDF_DOWNLOAD, true);
                }
                return lazyPdf.Value;
            }
            set
            {
                updateProperty<bool>(SYNC_LAZY_PDF_DOWNLOAD, value, false);
                lazyPdf = value;
            }
        }

        private bool? lazyAudio;
        public bool LazyAudioDownload
        {
            get
            {
                if (lazyAudio == null)
                {
                    lazyAudio = getProperty<bool>(SYNC_LAZY_AUDIO_DOWNLOAD, true);
                }
                return lazyAudio.Value;
            }
            set
            {
                updateProperty<bool>(SYNC_LAZY_AUDIO_DOWNLOAD, value, false);
                lazyAudio = value;
            }
        }

        /// <summary>
        /// This setting is fixed to true and has no key or row behind it.
        /// </summary>
        public bool LazyCatalogueDownload
        {
            get { return true; }
        }

        private bool? syncAutoWithGsm;
        public bool SyncAutoWithGsm
        {
            get
            {
                if(syncAutoWithGsm == null)
                {
                    syncAutoWithGsm = getProperty<bool>(SYNC_AUTO_GSM_KEY, true);
                }
                return syncAutoWithGsm.Value;
            }
            set
            {
                updateProperty<bool>(SYNC_AUTO_GSM_KEY, value, false);
                syncAutoWithGsm = value;
            }
        }

        /// <summary>
        /// The setting is persisted as an integer and cached as the enum.
        /// </summary>
        private GsmDownloadSetting? gsmDownload;
        public GsmDownloadSetting GsmDownload
        {
            get
            {
                if (gsmDownload == null)
                {
                    // The fallback is ASK_USER converted to int, and the result is cast back to
                    // the enum. A stored number that is not a defined member is returned unchanged
                    // as an undefined enum value, without an error.
                    gsmDownload = (GsmDownloadSetting)getProperty<int>(GSM_DOWNLOAD_KEY, (int)GsmDownloadSetting.ASK_USER);
                }
                return gsmDownload.Value;
            }
            set
            {
                // The enum is written as its underlying int, which matches the cast used when
                // reading it back.
                updateProperty<int>(GSM_DOWNLOAD_KEY, (int)value, false);
                gsmDownload = value;
            }
        }

        /// <summary>
        /// {0} receives the key string inside quotes, and the new value is bound as the :val
        /// parameter.
        /// </summary>
        private const string QUERY_UPDATE = "UPDATE Sync_Settings SET value = :val WHERE key = '{0}'";
        protected override string UpdateQueryFormat
        {
            get { return QUERY_UPDATE; }
        }

        private const string QUERY_SELECT = "SELECT value FROM Sync_Settings WHERE key = '{0}'";
        protected override string SelectQueryFormat
        {
            get { return QUERY_SELECT; }
        }

        /// <summary>
        /// The column order here is value and then key, matching :val followed by the quoted key.
        /// </summary>
        private const string QUERY_INSERT = "INSERT INTO Sync_Settings(value, key) VALUES (:val, '{0}')";
        protected override string InsertQueryFormat
        {
            get { return QUERY_INSERT; }
        }
    }
}
