namespace Ralmetra.Reader.Db.Configuration
{
	/// <summary> Class describes one catalogue language filter. </summary>
	public class LanFilter
	{
		/// <summary>
		/// The name should be the locale tag of language, ie. "en" for english or "pl" for polish.
		/// </summary>
		public virtual string Locale { get; internal set; }

		/// <summary>
		/// Indicates whether the filter allows the language to be included in catalogue responses or not.
		/// Set it to disable or enable filter.
		/// </summary>
		public virtual bool Enabled { get; set; }

		/// <summary>
		/// Is the primary key for corresponding database object.
		/// </summary>
		public virtual short Id { get; protected set; }

        /// <summary>
        /// Constructing LanFilter entity.
        /// </summary>
        internal LanFilter(string lan, bool en, short id)
		{
			// Internal, so filters are created only within this assembly. Locale is kept exactly
			// as given and is not normalized.
			this.Locale = lan;
			this.Enabled = en;
			this.Id = id;
		}

		/// <summary>
		///	 Copy constructor.
		/// </summary>
		internal LanFilter(LanFilter other)
		{
			// Copies the three values, so toggling Enabled on the copy leaves the source
			// unchanged. A null argument throws NullReferenceException.
			this.Locale = other.Locale;
			this.Enabled = other.Enabled;
			this.Id = other.Id;
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		protected LanFilter()
		{
		}
	}
}
