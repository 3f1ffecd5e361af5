/*
 * Sleep timer events: a request to start a countdown for a duration, a request to stop it, and a
 * notice that it finished. The duration is not checked, so zero or negative spans reach
 * subscribers unchanged. The two data-free events each reuse one static instance.
 */
namespace Ralmetra.Events.Player;

using System;
using Core.Utils.Client;

public static class SleepModeEvents
{
    public class StartCountdownRequest
    {
        StartCountdownRequest(TimeSpan time)
        {
            Time = time;
        }

        public TimeSpan Time { get; }

        public static void Publish(TimeSpan time){
            EventsHub.Publish(new StartCountdownRequest(time));
        }
    }

    public class StopCountdownRequest
    {
        StopCountdownRequest() { }
        public static void Publish(){
            EventsHub.Publish(Instance);
        }

        static StopCountdownRequest Instance = new ();
    }

    public class CountdownFinished
    {
        CountdownFinished() { }
        public static void Publish(){
            EventsHub.Publish(Instance);
        }

        static CountdownFinished Instance = new ();
    }
}
