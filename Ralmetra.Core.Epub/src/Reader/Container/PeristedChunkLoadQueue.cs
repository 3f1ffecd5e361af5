/*
 * Preloads the HTML of persisted chapter chunks on a single background thread. EnqueueLoadAll
 * queues a task and wakes the thread, which takes tasks in order. For each task it loads the chunk
 * after the one holding the requested position, then the chunk before it, then every chunk, and
 * reprocesses the chapter if its dimensions no longer match the wrapper. Dispose makes the thread
 * exit at its next check and leaves queued tasks unprocessed.
 */
using Ralmetra.Android.IO;
using Ralmetra.Core.Epub.Reader.PageEstimator;
namespace Ralmetra.Core.Epub.Reader.Container {
	using System;
	using System.Collections.Generic;
	using System.Threading;

	public class PeristedChunkLoadQueue : IDisposable {
		private class LoadChapterTask {
			internal ProcessedChapter Chapter;
			internal int InitPosition;
		}

		private Thread loader;
		private Queue<LoadChapterTask> queue = new Queue<LoadChapterTask>();

		internal PeristedChunkLoadQueue(IChapterHtmlWrapper wrapper) {
			ctx = wrapper;
			loader = new Thread(Process) {IsBackground = true, Name = "PersistedChapterLoader"};
			loader.Start();
		}

		/// <summary>
		/// priorityPos is a position inside pc, and the chunks around it are loaded first.
		/// </summary>
		public void EnqueueLoadAll(ProcessedChapter pc, int priorityPos) {
			lock(queue) {
				queue.Enqueue(new LoadChapterTask {Chapter = pc, InitPosition = priorityPos});
				Monitor.Pulse(queue);
			}
		}

		private IChapterHtmlWrapper ctx;

		private void Process() {
			try {
				while(true) {
					LoadChapterTask task = null;
					ProcessedChapter pc;
					lock(queue) {
						// Waits while the queue is empty; Dispose pulses the same monitor, so the
						// wait ends and the thread returns.
						while(!isDisposed && queue.Count == 0) {
							Monitor.Wait(queue);
						}
						if(isDisposed) {
							return;
						}
						task = queue.Dequeue();
					}
					if(task == null) {
						return;
					}
					pc = task.Chapter;
					try {
						var chunks = pc.GetChunks();
						var currentChunkIdx = pc.GetChunkIndexForPosition(task.InitPosition);
						// A chunk that is not a PersistedChapterChunk makes the cast throw, which
						// ends the task in the catch below.
						if(currentChunkIdx < chunks.Length - 1) { //there is next one
							LoadContent((PersistedChapterChunk)chunks[currentChunkIdx + 1]);
						}
						lock(queue) {
							if(isDisposed) {
								return;
							}
						}
						if(currentChunkIdx > 0) {//there is previous one
							LoadContent((PersistedChapterChunk)chunks[currentChunkIdx - 1]);
						}
						lock(queue) {
							if(isDisposed) {
								return;
							}
						}
						// LoadContent skips chunks that are already loaded, so the two neighbours
						// loaded above are not read again.
						foreach(var chunk in chunks) {
							LoadContent((PersistedChapterChunk)chunk);
							lock(queue) {
								if(isDisposed) {
									return;
								}
							}
						}
						// The comparison uses the wrapper's width and page height as they are at
						// this point, after all chunks have loaded.
						var conf = ctx.CurrentConfig;
						if(pc.ProcessedWidth != ctx.EffectiveContentWidth
							|| pc.ProcessedHeight != conf.PageHeight) {
							pc.Reprocess();
						}
					} catch(Exception) {
					}
				}
			} catch(ThreadAbortException) {}
		}

		private void LoadContent(PersistedChapterChunk pcc) {
			if(!pcc.HtmlIsLoaded) {
				pcc.LoadHtml();
			}
		}

		private bool isDisposed;

		public void Dispose() {
			lock(queue) {
				isDisposed = true;
				Monitor.Pulse(queue);
			}
		}
	}
}
