/*
 * Contract for picking a directory and checking access to a path.
 */
using System;
using Optional;

namespace Ralmetra.Mobile.Kindle
{
	public interface IKindleDirectoryManager
	{
		IObservable<Option<string>> Pick();

		bool HasAccessToDirectory(string directoryPath);
	}
}
