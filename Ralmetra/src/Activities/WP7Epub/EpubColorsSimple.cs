/*
 * Keeps reader colour settings in memory only, starting with UseDefault set and no colours.
 * Initialize and Save do nothing, so nothing is persisted.
 */
using Android.Graphics;
using Ralmetra.Core.Epub.Reader;

namespace Ralmetra.Activities.WP7Epub
{
	public class EpubColorsSimple : IEpubColorConfig
	{
		public EpubColorsSimple ()
		{
			this.UseDefault = true;
		}
		#region IEpubColorConfig implementation
		public bool UseDefault
		{
			get;
			set;
		}

		public EpubColor ForegroundColor
		{
			get;
			set;
		}

		public EpubColor BackgroundColor
		{
			get;
			set;
		}

		public EpubColor HighlightColor
		{
			get;
			set;
		}

		public void Initialize ()
		{
		}
		public void Save ()
		{
		}
		#endregion
	}
}
