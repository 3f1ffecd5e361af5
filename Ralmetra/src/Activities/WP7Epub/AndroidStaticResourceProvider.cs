/*
 * Supplies the Android reader page with its script, style, cover and image resources from the
 * Paging resources. The paging script is prefixed with the server port and DPI scale, so page code
 * knows where the local command server listens. jQuery is supplied as an empty string.
 */
using System;
using System.Globalization;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Activities.WP7Epub
{
	public class AndroidStaticResourceProvider : IStaticResourcesProvider
	{
		private int serverPort;
		private float _dpiScale;

		public AndroidStaticResourceProvider (int serverPort, float dpiScale = 1.0f)
		{
			this.serverPort = serverPort;
			this._dpiScale = dpiScale;
		}

		#region IStaticResourcesProvider implementation
		public string GetJQuery()
		{
			return string.Empty;
		}
		public int GetJQueryLength()
		{
			return 0;
		}
		public string GetPagingScript()
		{
			// Invariant culture keeps the decimal point a dot, so the script reads 1.5 rather than
			// 1,5 on comma-decimal locales and stays valid JavaScript.
			return string.Format("var serverPort = {0};\r\nvar dpiScale = {1};\r\n", serverPort, _dpiScale.ToString(CultureInfo.InvariantCulture)) + Paging.android_paging;
		}
		/// <summary>
		/// Measures the full script including the prefix, rebuilding it on each call.
		/// </summary>
		public int GetPagingScriptLength()
		{
			return GetPagingScript().Length;
		}
		public string GetPagingStyle(string uniqueClassName)
		{
			return uniqueClassName + Paging.paging_static;
		}
		public string GetDefaultCoverHtml(string coverSrc)
		{
			return String.Format(Paging.android_cover, coverSrc);
		}
		public string GetNoChapterContentText()
		{
			return StringResources.epub_empty_chapter;
		}
		public string GetDefaultImageBase64()
		{
			return Paging.default_image;
		}
		public string GetLoaderImageBase64()
		{
			return Paging.default_image;
		}
		public string GetSelectionPointerStartBase64()
		{
			return Paging.selection_pointer;
		}
		public string GetSelectionPointerEndBase64()
		{
			return Paging.selection_pointer;
		}
		/// <summary>
		/// True because both pointer getters return the same image.
		/// </summary>
		public bool HasSameSelectionPointers
		{
			get
			{
				return true;
			}
		}
		#endregion
	}
}
