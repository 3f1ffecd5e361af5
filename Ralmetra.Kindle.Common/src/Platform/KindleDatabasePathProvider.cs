/*
 * Builds the database file path by joining DatabaseFileName to the app's private Android directory
 * named by DatabaseDirectory, which is resolved once at construction.
 */
using System.IO;
using Android.App;
using Android.Content;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Kindle.Common.Platform
{
	public class KindleDatabasePathProvider : IKindleDatabasePathProvider
	{
		private const string DatabaseDirectory = "db";
		private const string DatabaseFileName = "ralmetra-kindle.realm";

		private readonly string _directoryPath;

		public KindleDatabasePathProvider()
		{
			// Each ProvideDbPath call reuses this one resolved directory.
			_directoryPath = GetDirectoryPath();
		}

		private static string GetDirectoryPath()
		{
			var dir = Application.Context.GetDir(DatabaseDirectory, FileCreationMode.Private)
				.SomeNotNull();

			// ValueOrFailure throws if GetDir returned null, so construction fails rather than
			// yielding a path.
			return dir.Map(file => file.AbsolutePath).ValueOrFailure();
		}

		public string ProvideDbPath()
		{
			return Path.Combine(_directoryPath, DatabaseFileName);
		}
	}
}
