/*
 * Names the five scheduler choices that ToScheduler resolves against a provider.
 */
namespace Ralmetra.Core.Utils.Client;

public enum SchedulerKind
{
    CurrentThread,
    
    Immediate,
    
    NewThread,
    
    TaskPool,
    
    UiScheduler
}
