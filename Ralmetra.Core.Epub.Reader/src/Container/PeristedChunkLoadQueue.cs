using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// A single background task loads a chapter's persisted chunk HTML, nearest to the reading
    /// position first.
    /// </summary>
    public class PeristedChunkLoadQueue : IDisposable
    {
        private Task loader;
        private readonly IChapterHtmlWrapper ctx;
        private bool isDisposed;

        private Queue<LoadChapterTask> queue = new Queue<LoadChapterTask>();

        internal PeristedChunkLoadQueue(IChapterHtmlWrapper wrapper)
        {
            ctx = wrapper;
            loader = new Task(Process);
            loader.Start();
        }

        public void EnqueueLoadAll(ProcessedChapter pc, Int32 priorityPos)
        {
            lock (queue)
            {
                queue.Enqueue(new LoadChapterTask { Chapter = pc, InitPosition = priorityPos });
                // Wakes the worker if it is waiting on an empty queue.
                System.Threading.Monitor.Pulse(queue);
            }
        }

        void Process()
        {
            while (true)
            {
                LoadChapterTask task = null;
                ProcessedChapter pc;
                lock (queue)
                {
                    while (!isDisposed && queue.Count == 0)
                    {
                        // Waiting inside the loop guards against wake-ups that leave the queue
                        // still empty.
                        System.Threading.Monitor.Wait(queue);
                    }
                    if (isDisposed) break;
                    task = queue.Dequeue();

                    if (task == null) return;

                    pc = task.Chapter;
                }
                try
                {
                    ProcessedChapterChunk[] chunks = pc.GetChunks();
                    // Idle loading of chunks from file

                    // try to load chunk containing initial position, so the user will see
                    // always the requested location
                    int initIdx = pc.GetChunkIndexForPosition(task.InitPosition);

                    // if there are more chunks behind initIdx, we load the behind chunk before
                    // otherwise we load the one before init
                    if (initIdx < chunks.Length - 1)
                    {
                        // The chunk after the requested one is loaded first, then the one before
                        // it; the chunk at the position itself is loaded by the full pass.
                        LoadContent((PersistedChapterChunk)chunks[initIdx + 1]);
                    }
                    lock (queue)
                    {
                        if (isDisposed) break;
                    }
                    if (initIdx > 0)
                    {
                        LoadContent((PersistedChapterChunk)chunks[initIdx - 1]);
                    }

                    lock (queue)
                    {
                        if (isDisposed) break;
                    }

                    // now load all the chunks, but stop if the queue is disposed
                    foreach (PersistedChapterChunk pcc in chunks)
                    {
                        LoadContent(pcc);

                        lock (queue)
                        {
                            // The disposed flag is checked between chunks so Dispose stops the
                            // worker after the current load.
                            if (isDisposed) return;
                        }
                    }

                    // if the chunks are persisted with other configuration than what we are using,
                    // reprocess
                    //
                    // reprocessing of whole chapter is used only when the chunks are already persisted and
                    // the configuration "screen" changes
                    // we use only this mechanism, as the chunks are created alone when in front or pre-processed
                    // this scenario occurs, when there are chapters, which were loaded from the cache and not processed, so they are the same as the one
                    // persisted, but on app restart, font is changed immediately - the chunks are revalidated against new configuration
                    // and replaced, when something appearing in foreground needs recalculation
                    //
                    // if the container is closed while we are processing this, reprocess will anyway complete before dispose is called
                    // this can cause a minimal usage of cpu after user closes the book, until the task is not finished
                    var currCfg = ctx.CurrentConfig;
                    // Chunks saved with another page width or height are reprocessed for the
                    // current layout.
                    if (pc.ProcessedWidth != ctx.EffectiveContentWidth || pc.ProcessedHeight != currCfg.PageHeight)
                    {
                        pc.Reprocess();
                    }
                }
                catch
                {
                    // Not much to do here, just stop the task
                }
            }
        }

        private void LoadContent(PersistedChapterChunk pcc)
        {
            if (!pcc.HtmlIsLoaded)
            {
                pcc.LoadHtml();
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            lock (queue)
            {
                isDisposed = true;
                // Wakes a waiting worker so it sees the disposed flag and exits.
                System.Threading.Monitor.Pulse(queue);
            }
        }

        #endregion

        private class LoadChapterTask
        {
            internal ProcessedChapter Chapter;
            internal Int32 InitPosition;
        }
    }
}
