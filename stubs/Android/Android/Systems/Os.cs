// Stand-in for Mono.Android's Android.Systems.Os: a pipe is an in-memory pipe; Dup2 onto the
// standard output (1) or error (2) sends this process's Console output into the descriptor.
using System;
using System.IO;
using System.IO.Pipes;

namespace Android.Systems
{
	public sealed partial class Os : Java.Lang.Object
	{
		public static Java.IO.FileDescriptor[] Pipe()
		{
			var writer = new AnonymousPipeServerStream(PipeDirection.Out);
			var reader = new AnonymousPipeClientStream(PipeDirection.In, writer.ClientSafePipeHandle);
			return new[] { new Java.IO.FileDescriptor(reader), new Java.IO.FileDescriptor(writer) };
		}

		public static Java.IO.FileDescriptor Dup(Java.IO.FileDescriptor oldFd) => oldFd;

		public static Java.IO.FileDescriptor Dup2(Java.IO.FileDescriptor oldFd, int newFd)
		{
			var writer = new StreamWriter(oldFd.Stream) { AutoFlush = true };
			switch (newFd)
			{
				case 1:
					Console.SetOut(writer);
					break;
				case 2:
					Console.SetError(writer);
					break;
				default:
					throw new ErrnoException("dup2", 9);
			}

			return oldFd;
		}
	}
}
