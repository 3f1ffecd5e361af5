/*
 * Shape of a stored font item: id, font file path, and an optional preview image path that can be
 * set afterwards.
 */
using System;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Models;
using Optional;
namespace Ralmetra.Mobile.Db.Font.Models
{
	public interface IFontItem : IPersistedItem, INotifyPropertyChanged
	{
		Guid Id { get; }

		string FilePath { get; }

		Option<string> ImagePreviewFilePath { get; }

		void UpdateImagePreviewFilePath(string imagePreviewFilePath);
	}
}
