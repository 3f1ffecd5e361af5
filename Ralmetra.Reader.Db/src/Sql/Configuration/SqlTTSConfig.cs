/*
 * Holds text-to-speech options (voice, gender, speed, character counters, limits and buffer size)
 * as rows of the TtsConfig key-value table, cached after the first read in the same way as the
 * other settings classes. String settings use null and numeric settings use -1 as the not-loaded
 * marker, and most lookups pass a default constant. The locale and reader name are not stored
 * separately; they are derived from the stored voice string. Setters update the cache before
 * writing the row.
 */
using System;
using System.Text;
using Ralmetra.Reader.Db.Configuration;

namespace Ralmetra.Reader.Db.Sql.Configuration
{
	class SqlTTSConfig : AAutoFillSettingsDb, ITTSSettings
	{
		private const string SPEECH_SPEED_KEY = "speech-speed";
		private const string SPEECH_USED_CHARS_KEY = "speech-used-chars";
		private const string SPEECH_TOTAL_CHARS_KEY = "speech-total-chars";
		private const string SPEECH_CHARS_LIMIT_KEY = "speech-chars-limit";
		private const string SPEECH_VOICE_KEY = "speech-voice";
		private const string SPEECH_LOCALE_KEY = "speech-locale";
		private const string SPEECH_SEX_KEY = "speech-sex";
		private const string SPEECH_MAX_CHARS_KEY = "speech-max-chars";
		private const string SPEECH_BUFFER_KEY = "speech-buffer";

		private const int DEFAULT_SPEECH_SPEED = 100;
		private const int DEFAULT_MAX_CHARS = 300;
		private const int DEFAULT_SPEECH_BUFFER = 2;
		private const int DEFAULT_SPEECH_LIMIT = 4500;
		private const string DEFAULT_VOICE = null;
		private const string DEFAULT_SEX = "female";
		private const string DEFAULT_LAN = "pl";

		private string speechVoice;
		private string speechLocale;

		public string SpeechVoice
		{
			get
			{
				if (speechVoice == null)
				{
					// The null default is cast to string so that the generic type argument is
					// inferred as string. A stored or returned null leaves the cache unset, so the
					// lookup repeats on later gets.
					speechVoice = getProperty(SPEECH_VOICE_KEY, (string)null);
				}
				return speechVoice;
			}
			set
			{
				speechVoice = value;
				updateProperty(SPEECH_VOICE_KEY, speechVoice, false);
			}
		}

		public string SpeechLocale
		{
			get
			{
				// Takes the first two characters of the voice, or "pl" when no voice is set, and
				// maps "gb" to "en". For example, "gb_x" gives "en" and "pl_anna" gives "pl".
				var lan =(SpeechVoice ?? DEFAULT_LAN).Substring(0, 2);
				if (lan == "gb")
					return "en";
				return lan;
			}
			set
			{
				SpeechVoice = value;
			}
		}

		/// <summary>
		/// Returns the part after the underscore only when the voice contains exactly one '_'. For
		/// example, "pl_anna" gives "anna". The getter loads the stored voice if it is not yet
		/// cached.
		/// </summary>
		public string SpeechLectorName
		{
			get
			{
				// A null voice becomes an empty string, which splits into a single part, so the
				// result is null.
				string[] voiceparts = (SpeechVoice ?? string.Empty).Split('_');
				if (voiceparts.Length == 2)
				{
					return voiceparts[1];
				}
				return null;
			}
		}

		private string speechSex;

		public string SpeechSex
		{
			get
			{
				if (speechSex == null)
				{
					speechSex = getProperty(SPEECH_SEX_KEY, DEFAULT_SEX);
				}
				return speechSex;
			}
			set
			{
				speechSex = value;
				updateProperty(SPEECH_SEX_KEY, speechSex, false);
			}
		}

		/// <summary>
		/// -1 marks the value as not loaded, so a stored -1 cannot be cached and is read again on
		/// every get.
		/// </summary>
		private int speechSpeed = -1;
		public int SpeechSpeed
		{
			get
			{
				if (speechSpeed == -1)
				{
					speechSpeed = getProperty(SPEECH_SPEED_KEY, DEFAULT_SPEECH_SPEED);
				}
				return speechSpeed;
			}
			set
			{
				speechSpeed = value;
				updateProperty(SPEECH_SPEED_KEY, speechSpeed, false);
			}
		}

		private int speechUsedChars = -1;
		public int SpeechUsedChars
		{
			get
			{
				if (speechUsedChars == -1)
				{
					// Unlike the other counters, this lookup passes no fallback value.
					speechUsedChars = getProperty<int>(SPEECH_USED_CHARS_KEY);
				}
				return speechUsedChars;
			}
			set
			{
				speechUsedChars = value;
				updateProperty(SPEECH_USED_CHARS_KEY, speechUsedChars, false);
			}
		}

		/// <summary>
		/// The total counter is a long, and it uses the same -1 marker.
		/// </summary>
		private long speechTotalChars = -1;
		public long SpeechTotalChars
		{
			get
			{
				if (speechTotalChars == -1)
				{
					speechTotalChars = getProperty<long>(SPEECH_TOTAL_CHARS_KEY);
				}
				return speechTotalChars;
			}
			set
			{
				speechTotalChars = value;
				updateProperty(SPEECH_TOTAL_CHARS_KEY, speechTotalChars, false);
			}
		}

		private int speechCharsLimit = -1;
		public int SpeechCharsLimit
		{
			get
			{
				if (speechCharsLimit == -1)
				{
					speechCharsLimit = getProperty<int>(SPEECH_CHARS_LIMIT_KEY, DEFAULT_SPEECH_LIMIT);
				}
				return speechCharsLimit;
			}
			set { 
				speechCharsLimit = value;
				updateProperty(SPEECH_CHARS_LIMIT_KEY, speechCharsLimit, false);
			}
		}

		private int speechMaxChars = -1;
		public int SpeechMaxChars
		{
			get
			{
				if (speechMaxChars == -1)
				{
					speechMaxChars = getProperty<int>(SPEECH_MAX_CHARS_KEY, DEFAULT_MAX_CHARS);
				}
				return speechMaxChars;
			}
			set
			{
				speechMaxChars = value;
				updateProperty(SPEECH_MAX_CHARS_KEY, speechMaxChars, false);
			}
		}

		private int speechBuffer = -1;
		public int SpeechBuffer
		{
			get
			{
				if (speechBuffer == -1)
				{
					speechBuffer = getProperty<int>(SPEECH_BUFFER_KEY, DEFAULT_SPEECH_BUFFER);
				}
				return speechBuffer;
			}
			set
			{
				speechBuffer = value;
				updateProperty(SPEECH_BUFFER_KEY, speechBuffer, false);
			}
		}

		/// <summary>
		/// Each value is obtained through its getter, so calling ToString can trigger database
		/// reads for settings not yet loaded. The result keeps a trailing ", ".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("lan={0}, ", SpeechLocale);
			sb.AppendFormat("voice={0}, ", SpeechSex);
			sb.AppendFormat("pace={0}, ", SpeechSpeed);
			sb.AppendFormat("total={0}, ", SpeechTotalChars);
			sb.AppendFormat("limit={0}, ", SpeechCharsLimit);
			return sb.ToString();
		}

		/// <summary>
		/// {0} receives the key string inside quotes, and the value is bound as :val.
		/// </summary>
		private const string QUERY_UPDATE = "UPDATE TtsConfig SET value = :val WHERE key = '{0}'";
		protected override string UpdateQueryFormat
		{
			get { return QUERY_UPDATE; }
		}

		private const string QUERY_SELECT = "SELECT value FROM TtsConfig WHERE key = '{0}'";
		protected override string SelectQueryFormat
		{
			get { return QUERY_SELECT; }
		}

		/// <summary>
		/// The column order is value and then key, matching :val followed by the quoted key.
		/// </summary>
		private const string QUERY_INSERT = "INSERT INTO TtsConfig(value, key) VALUES (:val, '{0}')";
		protected override string InsertQueryFormat
		{
			get { return QUERY_INSERT; }
		}

		/// <summary>
		/// Defines key as the primary key, so each key can appear in only one row and inserting a
		/// duplicate fails. SQLite matches table names case-insensitively, so TTSConfig here and
		/// TtsConfig in the queries refer to the same table.
		/// </summary>
		public const string CreateCommand =
			"create table TTSConfig(\n" +
			"\t                key varchar(20) NOT NULL PRIMARY KEY,\n" +
			"\t                value varchar(20) DEFAULT NULL\n" +
			"                );";
	}
}
