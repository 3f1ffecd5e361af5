/*
 * Builds the HTML wrapper settings for chapters from the app's global font, night mode, alignment
 * and line-spacing settings, with the font size multiplied by FontSizeScale. Images are handled by
 * a decoder that only measures them. The short constructor passes the server port to the resource
 * provider, which writes it into the paging script.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Util;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;

namespace Ralmetra.Activities.WP7Epub
{
	/// <summary>
	/// Chapter processor that applies the reader's font, colour, spacing and screen-density
	/// settings to chapter HTML.
	/// </summary>
	public class AndroidChapterProcessor : CachedChapterProcessor<Bitmap>
	{
		protected float _fontSizeScale = 1f;
		public float FontSizeScale
		{
			get
			{
				return _fontSizeScale;
			}
			set
			{
				// Zero or negative would give a zero or negative font size in CreateDefaultConfig.
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException("invalid font scale");
				}
				_fontSizeScale = value;
			}
		}

		public AndroidChapterProcessor(EpubContainer epub, int serverPort)
			: this(epub, new EpubColorsSimple(), new AndroidStaticResourceProvider(serverPort), new AndroidHashCalculator())
		{
		}

		public AndroidChapterProcessor(EpubContainer epub, IEpubColorConfig colors, IStaticResourcesProvider resProvider, IMD5HashCalculator hash) : base(epub, colors, resProvider, hash, new FileSystemIO(), null)
		{
		}

		#region override methods

		public override HtmlWrapperConfig CreateDefaultConfig()
		{
			IViewerConfig viewerConfig = Config.Instance.ViewerSettings;
			HtmlWrapperConfig config = new HtmlWrapperConfig(this.epubColors)
			{
				FontFace = Config.Instance.GuiSettings.FontName,
				FontSize = (int)(Config.Instance.GuiSettings.FontSize * _fontSizeScale),
				FontBold = Config.Instance.GuiSettings.FontBold,
				NightMode = viewerConfig.Mode == ViewerMode.NIGHT,
				Align = viewerConfig.Align != ViewerTextAlign.ORIGINAL ? viewerConfig.Align.ToString().ToLower() : String.Empty,
				LineSpacing = viewerConfig.IsLineSpacingAdjusted ? viewerConfig.LineSpacing.Value : Config.Instance.ViewerSettings.DEFAULT_LINE_SPACING,
				PageWidth = 480,
				PageHeight = 800,
			};
			return config;
		}

		#endregion

		protected override IImageBoundDecoder<Bitmap> Decoder
		{
			get
			{
				// Each access creates a new decoder; it reads only image bounds and returns a null
				// bitmap.
				return new AndroidImageDecoder();
			}
		}
	}
}
