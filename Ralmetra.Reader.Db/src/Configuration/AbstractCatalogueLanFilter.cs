using System;
using Ralmetra.Reader.Db.Sql.Configuration;


namespace Ralmetra.Reader.Db.Configuration
{
	/// <summary> 
	/// Presents current sttate of catalogue language filter.
	/// Gives you informations about which languages filter is set and
	/// which languages filter may contain.
	/// </summary>
	public abstract class AbstractCatalogueLanFilter
	{
		/// <summary>
		/// Returns all catalogue languages.
		/// </summary>
		public abstract LanFilter[] Available { get; }
		
		/// <summary>
		/// Returns the active filter languages.
		/// </summary>
		public abstract LanFilter[] Enabled { get; }
		
		/// <summary> 
		/// Changes states of languages in filter according to updated array.
		/// Ignores changing required language and empty languages.
		/// Returns true if any changes was made.
		/// </summary>
		public abstract bool update(LanFilter[] updated);

        /// <summary>
        /// Returns if language is enabled by Locale's name.
        /// </summary>
	    public bool isEnabled(String locale)
	    {
	        // string == is an ordinal, case-sensitive match, so "EN" does not match "en".
	        foreach (var possibleClone in Enabled)
	        {
                if (possibleClone.Locale == locale)
	            {
	                return true;
	            }
	        }
            return false;
	    }

		/// <summary> 
		/// Returns String in ',' separated order.
		/// Contains all currently enabled languages.
		/// </summary>
		public String getFilter()
		{
			// Enabled is read once, so the length check and the loop see the same array.
			var actual = Enabled;
			if (actual.Length == 0)
			{
				// This early return matters: with no items, the Remove below would be called on an
				// empty builder and throw.
				return string.Empty;
			}
			var builder = new System.Text.StringBuilder();
			foreach (LanFilter filter in actual)
			{
				builder.AppendFormat("{0},", filter.Locale);
			}
			// Drops the trailing comma: "en,pl," becomes "en,pl".
			builder.Remove(builder.Length - 1, 1);
			return builder.ToString();
		}
	}
}
