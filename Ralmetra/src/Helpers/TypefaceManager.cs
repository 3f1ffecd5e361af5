/*
 * Resolves font names to Typeface objects, trying app assets first and then the file system, and
 * keeps the last few successful results in an LRU cache. Initialize must run before Load or Get
 * can use assets, because the asset lookup needs the stored application context.
 */
using Android.Graphics;
using Android.Support.V4.Util;
using System;
using Android.Content;

namespace Ralmetra.Helpers
{
	public static class TypefaceManager
	{
		/// <summary>
		/// With a max size of 3 and the default size of one per entry, the cache holds at most
		/// three typefaces and evicts the least recently used one.
		/// </summary>
		private static readonly LruCache _typefaces = new LruCache(3);
		private static Context _context;

		public static void Initialize(Context context)
		{
			_context = context.ApplicationContext;
		}

		public static bool HasName(string name)
		{
            // Android's LruCache throws on a null key, and this catch turns that into false.
            try { return _typefaces.Get(name) != null; }
            catch (Exception) { return false; }
		}

		public static Typeface Load(string name)
		{
            if (string.IsNullOrEmpty(name)) { return null; }

			Typeface typeface = null;

			// If Initialize has not been called, _context is null and this throws, so only the
			// file-path attempt runs.
			try { typeface = Typeface.CreateFromAsset(_context.Assets, name); }
			catch (Exception) { if (typeface == null) { try { typeface = Typeface.CreateFromFile(name); } catch (Exception) { } } }

			// Null when both the asset and the file lookup fail.
			return typeface;
		}

		public static Typeface Get(string name)
		{
			Typeface typeface = null;

            // Null or whitespace names return null without touching the cache, whereas Load
            // rejects only null or empty names.
            if (!String.IsNullOrWhiteSpace(name))
            {
                try { typeface = _typefaces.Get(name) as Typeface; }
                catch (Exception) { return null; }

                if (typeface == null)
                {
                    typeface = Load(name);
                    // Failed loads are not cached, so each call for an unloadable name retries
                    // both sources.
                    if (typeface != null) { _typefaces.Put(name, typeface); }
                }
            }

            return typeface;
		}
	}
}
