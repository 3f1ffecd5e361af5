/*
 * Shape of a stored font file: identity, path and size, plus the metadata inherited from
 * IFontFileMeta, with one update method for each metadata field.
 */
using System;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Models;
using Optional;
namespace Ralmetra.Mobile.Db.Font.Models
{
	public interface IFontFile : IFontFileMeta, IPersistedItem, INotifyPropertyChanged
	{
		Guid Id { get; }

		string FilePath { get; }

		long FileSize { get; }

		void UpdateFontFamily(string fontFamily);

		void UpdateFontSubfamily(string fontSubfamily);

		void UpdateFontName(string fontName);

		void UpdateHasHeadTable(bool hasHeadTable);

		void UpdateHasNameTable(bool hasNameTable);

		void UpdateHasValidHeader(bool hasValidHeader);

		/// <summary>
		/// Bold and italic take Option values, so an unknown style can be stored as none instead of
		/// false.
		/// </summary>
		void UpdateIsBold(Option<bool> isBoldOrNone);

		void UpdateIsItalic(Option<bool> isItalicOrNone);
	}
}
