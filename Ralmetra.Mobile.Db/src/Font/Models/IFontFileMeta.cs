/*
 * Metadata read from a font file: validity flags plus name and style values, each an Option that
 * may be absent.
 */
using Optional;
namespace Ralmetra.Mobile.Db.Font.Models
{
	public interface IFontFileMeta
	{
		bool HasValidHeader { get; }

		bool HasHeadTable { get; }

		bool HasNameTable { get; }

		Option<string> FontFamily { get; }

		Option<string> FontSubfamily { get; }

		Option<string> FontName { get; }

		Option<bool> IsBold { get; }

		Option<bool> IsItalic { get; }
	}
}
