/*
 * Defines three small data types used when wrapping chapter HTML: an anchor identified by id and
 * file position, an event payload naming the kind of configuration change, and a layout and color
 * configuration for the wrapper. The anchor and the configuration compare by value, and their hash
 * codes are built so that equal objects hash alike. The configuration can be duplicated through
 * Clone.
 */
using Ralmetra.Core.Epub.Reader.Container;
namespace Ralmetra.Core.Epub.Reader.Container {
	using System;
	using System.Collections.Concurrent;
	using System.Text;

	public class HtmlAnchor {
		public string Id { get; private set; }
		public int FilePosition { get; set; }

		/// <summary>
		/// An anchor needs a non-empty id, otherwise ArgumentException is thrown, so Id is never
		/// null and GetHashCode can use it without a check; FilePosition starts at 0.
		/// </summary>
		public HtmlAnchor(string id) {
			if(string.IsNullOrEmpty(id)) {
				throw new ArgumentException();
			}
			this.Id = id;
		}

		public override string ToString() {
			return string.Format("id={0},fp={1}", Id, FilePosition);
		}

		public override bool Equals(object obj) {
			var ha = obj as HtmlAnchor;
			if(ha == null) {
				return false;
			}
			return ha.Id == this.Id && ha.FilePosition == this.FilePosition;
		}

		/// <summary>
		/// The hash is the id hash plus the position; anchors that are equal under Equals share
		/// both parts and therefore the same hash.
		/// </summary>
		public override int GetHashCode() {
			return Id.GetHashCode() + this.FilePosition;
		}
	}

	public sealed class ConfigChangedEventArgs {
		public ConfigChageType Type { get; set; }
	}

	public sealed class HtmlWrapperConfig : ICloneable {
		/// <summary>
		/// Reached only from Clone, which sets every property itself instead of reading a color
		/// configuration.
		/// </summary>
		private HtmlWrapperConfig() { }

		/// <summary>
		/// Layout properties keep their defaults until the caller sets them; only the color
		/// properties come from colors. When UseDefault is set, fixed color values are used and the
		/// color objects on colors are not read.
		/// </summary>
		public HtmlWrapperConfig(IEpubColorConfig colors) {
			UseDefaultColors = colors.UseDefault;
			if(!UseDefaultColors) {
				NightModeBackground = colors.ForegroundColor.CssName;
				NightModeForeground = colors.BackgroundColor.CssName;
				HighlightColor = colors.HighlightColor.CssName;
			}
			else {
				NightModeBackground = "black";
				NightModeForeground = "white";
				HighlightColor = "#5e9732";
			}
		}

		public int FontSize { get; set; }
		public string FontFace { get; set; }
		public bool FontBold { get; set; }
		public int TopBottomMargin { get; set; }
		public int SideMargin { get; set; }
		public int PageWidth { get; set; }
		public int PageHeight { get; set; }
		public double LineSpacing { get; set; }
		public string Align { get; set; }
		public bool NightMode { get; set; }
		public string NightModeBackground { get; set; }
		public string NightModeForeground { get; set; }
		public string HighlightColor { get; set; }
		public bool UseDefaultColors { get; set; }

		public override string ToString() {
			var sb = new StringBuilder();
			sb.AppendFormat("font:{0}, {1}, {2}; ", FontSize, FontFace, FontBold);
			sb.AppendFormat("top margin:{0}; ", TopBottomMargin);
			sb.AppendFormat("side margin:{0}; ", SideMargin);
			sb.AppendFormat("width:{0}; ", PageWidth);
			sb.AppendFormat("height:{0}; ", PageHeight);
			sb.AppendFormat("spacing:{0}; ", LineSpacing);
			sb.AppendFormat("align:{0}; ", Align);
			sb.AppendFormat("night:{0};", NightMode);
			sb.AppendFormat("default colors:{0};", UseDefaultColors);
			sb.AppendFormat("fore color:{0};", NightModeBackground);
			sb.AppendFormat("back color:{0};", NightModeForeground);
			sb.AppendFormat("highlight color:{0}", HighlightColor);


			return sb.ToString();
		}

		/// <summary>
		/// Compares all fourteen properties; strings compare by value through ==, and LineSpacing
		/// must match exactly as a double.
		/// </summary>
		public override bool Equals(object obj) {
			var hwc = obj as HtmlWrapperConfig;
			if(hwc == null) {
				return false;
			}
			return hwc.FontFace == this.FontFace &&
					   hwc.FontSize == this.FontSize &&
					   hwc.FontBold == this.FontBold &&
					   hwc.NightMode == this.NightMode &&
					   hwc.NightModeBackground == this.NightModeBackground &&
					   hwc.NightModeForeground == this.NightModeForeground &&
					   hwc.PageHeight == this.PageHeight &&
					   hwc.PageWidth == this.PageWidth &&
					   hwc.SideMargin == this.SideMargin &&
					   hwc.TopBottomMargin == this.TopBottomMargin &&
					   hwc.Align == this.Align &&
					   hwc.LineSpacing == this.LineSpacing &&
					   hwc.UseDefaultColors == this.UseDefaultColors &&
					   hwc.HighlightColor == this.HighlightColor;
		}

		/// <summary>
		/// Hashes only the layout fields and leaves out night mode, colors and UseDefaultColors,
		/// which stays consistent with Equals. LineSpacing is truncated, so 1.2 and 1.8 both add 1.
		/// </summary>
		public override int GetHashCode() {
			return this.PageHeight
				+ this.PageWidth
				+ this.SideMargin
				+ this.TopBottomMargin
				+ this.FontSize
				+ (this.FontFace != null ? this.FontFace.GetHashCode() : 0)
				+ this.FontBold.GetHashCode()
				+ (int)this.LineSpacing
				+ (this.Align != null ? this.Align.GetHashCode() : 0);
		}

		/// <summary>
		/// The new instance carries the same fourteen property values, so it is equal to the source
		/// under Equals.
		/// </summary>
		public object Clone() {
			return new HtmlWrapperConfig {
				Align = this.Align,
				FontFace = this.FontFace,
				FontSize = this.FontSize,
				FontBold = this.FontBold,
				HighlightColor = this.HighlightColor,
				LineSpacing = this.LineSpacing,
				NightMode = this.NightMode,
				NightModeBackground = this.NightModeBackground,
				NightModeForeground = this.NightModeForeground,
				PageHeight = this.PageHeight,
				PageWidth = this.PageWidth,
				SideMargin = this.SideMargin,
				TopBottomMargin = this.TopBottomMargin,
				UseDefaultColors = this.UseDefaultColors,
			};
		}
	}
}
