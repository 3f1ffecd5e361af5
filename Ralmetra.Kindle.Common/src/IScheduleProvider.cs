using System.Reactive.Concurrency;

namespace Ralmetra.Kindle.Common
{
    public interface IScheduleProvider
    {
        IScheduler TaskPool { get; }
    }
}
