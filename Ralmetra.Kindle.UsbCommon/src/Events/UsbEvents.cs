using Ralmetra.Kindle.Utils.Client;

namespace Ralmetra.Kindle.UsbCommon.Events
{
  public static class UsbEvents
  {
    /// <summary>
    /// Event will be published when user interrupts MTP detecting.
    /// </summary>
    public class UsbDetectionInterrupted
    {
      /// <summary>
      /// One shared instance is reused for every publish, since the event carries no data.
      /// </summary>
      private static readonly UsbDetectionInterrupted Instance = new UsbDetectionInterrupted();

      /// <summary>
      /// Private so the event can only be raised through Publish.
      /// </summary>
      private UsbDetectionInterrupted()
      {
      }

      public static void Publish()
      {
        EventsHub.Publish(Instance);
      }
    }

    /// <summary>
    /// This event will retry MTP detecting, if any will called.
    /// </summary>
    public class RetryDeviceDetectionRequested
    {
      /// <summary>
      /// One shared instance is reused for every publish, since the event carries no data.
      /// </summary>
      private static readonly RetryDeviceDetectionRequested Instance = new RetryDeviceDetectionRequested();

      private RetryDeviceDetectionRequested()
      {
      }

      public static void Publish()
      {
        EventsHub.Publish(Instance);
      }
    }
  }
}
