/*
 * Exception types for container failures. InvalidEpubException wraps any error raised while
 * opening or parsing a book, and EntryNotFoundException reports a zip path that is missing from
 * the archive.
 */
namespace Ralmetra.Core.Epub.Reader.Container {
	using System;

	public class EpubContainerException : Exception {
		internal EpubContainerException(string msg) : base(msg) {}
		internal EpubContainerException(string msg, Exception inner) : base(msg, inner) {}
	}

	public class InvalidEpubException : EpubContainerException {
		public InvalidEpubException(Exception reason) : base("Epub file is not valid", reason) {}

		public InvalidEpubException(string msg, Exception reason): base(msg, reason){}
	}

	public class EntryNotFoundException : EpubContainerException {
		internal EntryNotFoundException(string path) : base("Unable to find file " + path + " in epub") {}
	}
}
