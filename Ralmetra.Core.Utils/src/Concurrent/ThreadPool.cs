using System;

namespace Ralmetra.Core.Utils.Concurrent
{
    /// <summary>
    /// A job for ThreadPool: the action and the arguments it is called with.
    /// </summary>
    public class JobDescription
    {
        public Action<object[]> Action { get; set; }
        public object[] Args { get; set; }
    }

    /// <summary>
    /// Runs queued jobs on the process thread pool until Stop; jobs queued after Stop are dropped,
    /// jobs already running finish.
    /// </summary>
    public class ThreadPool
    {
        private volatile bool stopped;

        public void QueueUserWorkItem(JobDescription job)
        {
            if (stopped) return;
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                if (!stopped) job.Action(job.Args);
            });
        }

        public void Stop()
        {
            stopped = true;
        }
    }
}
