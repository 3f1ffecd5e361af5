// Stand-in for Mono.Android's Android.Content.Res.AssetManager: the app's assets are the files
// under AssetManager.Folder (default: the Assets folder beside the host program).
using System;
using System.IO;
using System.Linq;

namespace Android.Content.Res
{
	public partial class AssetManager : Java.Lang.Object
	{
		static string _folder;

		public static string Folder
		{
			get => _folder ?? Path.Combine(AppContext.BaseDirectory, "Assets");
			set => _folder = value;
		}

		public Stream Open(string fileName) => File.OpenRead(Path.Combine(Folder, fileName));

		public string[] List(string path)
		{
			var folder = Path.Combine(Folder, path ?? string.Empty);
			return Directory.Exists(folder)
				? Directory.EnumerateFileSystemEntries(folder).Select(Path.GetFileName).ToArray()
				: Array.Empty<string>();
		}
	}
}
