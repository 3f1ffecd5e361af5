/*
 * Base for settings classes, holding the preferences object and giving typed write helpers that
 * each commit on their own.
 */
using Android.Content;
using System;

namespace Ralmetra.UserPreferences
{
	public abstract class BaseSettings
	{
		protected ISharedPreferences _sharedPrefs;

		protected bool WriteBoolean(string key, bool value)
		{
			return Write(editor => editor.PutBoolean(key, value));
		}

		protected bool WriteInt(string key, int value)
		{
			return Write(editor => editor.PutInt(key, value));
		}

		protected bool WriteLong(string key, long value)
		{
			return Write(editor => editor.PutLong(key, value));
		}

		protected bool WriteString(string key, string value)
		{
			return Write(editor => editor.PutString(key, value));
		}

		/// <summary>
		/// Opens a new editor, applies one put and commits it at once, returning the result of
		/// Commit; each write is therefore a separate commit.
		/// </summary>
		private bool Write(Action<ISharedPreferencesEditor> putAction)
		{
			var editor = _sharedPrefs.Edit();

			putAction(editor);

			return editor.Commit();
		}

		public BaseSettings(ISharedPreferences sharedPrefs)
		{
			_sharedPrefs = sharedPrefs;
		}
	}
}
