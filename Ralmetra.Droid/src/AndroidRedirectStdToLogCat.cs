/*
 * Sends everything the process writes to standard output into logcat, one entry per line. Start
 * creates a pipe, duplicates its write end onto descriptor 1 and starts a background thread that
 * reads the other end, splits the bytes on newline and logs each line as UTF-8 under the
 * application name. The thread option is the started flag: it is set before the thread runs and
 * cleared once the pipe reaches end of stream.
 */
using System;
using System.Text;
using System.Threading;
using Android.Systems;
using JetBrains.Annotations;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;

namespace Ralmetra.Droid
{
	/// <summary>
	///     Redirect standard console output file descriptors to logcat.
	///     Call Start method before any other code is executed
	/// </summary>
	public static class AndroidRedirectStdToLogCat
	{
		private static Option<Thread> _thread;
		private static bool IsStarted => _thread.HasValue;

		public static void Start([NotNull] string applicationName)
		{
			if (applicationName == null)
			{
				throw new ArgumentNullException(nameof(applicationName));
			}

			// A repeated call while the reader thread is alive returns here, so it does not create
			// a second pipe.
			if (IsStarted)
			{
				return;
			}

			var descriptors = Os.Pipe();

			if (descriptors == null)
			{
				throw new Exception("Could not create pipe");
			}

			var pipeReaderFileDescriptor = descriptors[0];
			// From here on, writes to descriptor 1 go into the pipe instead of the original
			// output.
			Os.Dup2(descriptors[1], 1); // STD_OUT_FILENO

			var thread = new Thread(ThreadLoop);
			_thread = thread.Some();
			thread.Start(new ThreadParameters(applicationName, pipeReaderFileDescriptor));
		}

		private static void ThreadLoop(object parameter)
		{
			try
			{
				if (parameter is not ThreadParameters param)
				{
					throw new Exception("Parameter object expected.");
				}

				// index counts the bytes of an unfinished line kept at the front of buffer; the
				// next read appends after them.
				var buffer = new byte[512];
				var newLineByte = (byte) '\n';
				var index = 0;

				string appName = param.ApplicationName;

				using var pipeDataStream = new Java.IO.FileInputStream(param.PipeReaderFileDescriptor);

				int readCount;
				while ((readCount = pipeDataStream.Read(buffer, index, buffer.Length - index)) > 0)
				{
					var count = index + readCount;
					var lineStart = 0;

					while (true)
					{
						var newLineIndex = Array.IndexOf(buffer, newLineByte, lineStart, count - lineStart);

						if (newLineIndex == -1)
						{
							break;
						}

						var bytesCount = newLineIndex - lineStart;
						WriteToLogCat(buffer, lineStart, bytesCount, appName);
						lineStart = newLineIndex + 1;
					}

					// Example: buffer holds "ab\ncd" (count 5); "ab" is logged, lineStart is 3,
					// and "cd" moves to the front with index 2.
					var remainingByteCount = count - lineStart;

					switch (remainingByteCount)
					{
						case > 0:
						{
							// A full 512-byte buffer with no newline cannot grow, so it is logged
							// as one entry and reading restarts at 0.
							if (remainingByteCount == buffer.Length)
							{
								WriteToLogCat(buffer, lineStart, count, appName);
								index = 0;
							}
							else
							{
								if (lineStart != 0)
								{
									Buffer.BlockCopy(buffer, lineStart, buffer, 0, remainingByteCount);
								}

								index = remainingByteCount;
							}

							continue;
						}

						case 0:
							//Buffer contains no partial line, can start from the beginning
							index = 0;
							break;
					}
				}

				//Print any remaining text in buffer
				if (index > 0)
				{
					WriteToLogCat(buffer, 0, index, appName);
				}

				_thread = Option.None<Thread>();
			}
			catch (Exception ex)
			{
				nameof(AndroidRedirectStdToLogCat).LogDebug(ex.ToString());
			}
		}

		private static void WriteToLogCat(byte[] bytes, int index, int count, string applicationName)
		{
			var message = Encoding.UTF8.GetString(bytes, index, count);
			applicationName.LogDebug(message);
		}

		private sealed record ThreadParameters(string ApplicationName, Java.IO.FileDescriptor PipeReaderFileDescriptor);
	}
}
