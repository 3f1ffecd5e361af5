/*
 * An animated sync indicator: a 16-pixel image view that cycles through twelve embedded frames
 * while IsActive is true. Setting IsActive to true starts an async loop that polls every 30 ms and
 * shows the next frame once 140 ms have passed since the last change. Setting it false ends the
 * loop at its next check. The frame index is kept, so a restart resumes where the animation
 * stopped.
 */
using System;
using System.Diagnostics;
using Xwt;
using Xwt.Drawing;
using Ralmetra.Kindle.Resources;
using System.Threading.Tasks;
using xwtimage = Xwt.Drawing.Image;

namespace Ralmetra.Kindle.Common.Widgets
{
  public class Loader
  {
    private ImageView syncIcon { get; set; }

    public Widget Content
    {
      get { return syncIcon; }
    }

    private bool isActive = false;
    public bool IsActive
    {
      get { return isActive; }
      set
      {
        // Each assignment of true calls RotateArrows; false only clears the flag the loop watches.
        isActive = value;
        if (isActive)
        {
          RotateArrows();
        }
      }
    }

    public bool Visible
    {
      get { return syncIcon.Visible; }
      set { syncIcon.Visible = value; }
    }

    /// <summary>
    /// Loaded once per instance when the object is created; frameNum indexes into this array.
    /// </summary>
    private xwtimage[] rotatingArrowsFrames = new xwtimage[] {
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_1.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_2.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_3.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_4.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_5.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_6.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_7.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_8.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_9.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_10.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_11.png")),
      xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_12.png"))
    };

    private Stopwatch rotateArrowsTimeCounter = new Stopwatch();
    private TimeSpan rotateArrowsFrameDelay = TimeSpan.FromMilliseconds(140);
    private int frameNum = 0;

    public Loader()
    {
      // Shows the first frame until the animation starts.
      syncIcon = new ImageView()
      {
        HorizontalPlacement = WidgetPlacement.Center,
        VerticalPlacement = WidgetPlacement.Center,
        MinHeight = 16,
        MinWidth = 16,
        Image = xwtimage.FromStream(ImagesReciever.GetEmbeddedImage("sync_1.png"))
      };
    }

    private async void RotateArrows()
    {
      // Any exception thrown in the loop is swallowed, which ends the animation.
      try
      {
        // Start does not reset a running Stopwatch, and the loop never stops it. After a pause,
        // the first check usually finds 140 ms elapsed and advances at once.
        rotateArrowsTimeCounter.Start();
        syncIcon.Image = rotatingArrowsFrames[frameNum];
        while (isActive)
        {
          if (rotateArrowsTimeCounter.Elapsed >= rotateArrowsFrameDelay)
          {
            rotateArrowsTimeCounter.Restart();
            frameNum++;
            // Wraps after the last frame: index 11 plus one gives 12, and 12 % 12 is 0.
            frameNum %= rotatingArrowsFrames.Length;
            syncIcon.Image = rotatingArrowsFrames[frameNum];
          }
          // With 30 ms polling a frame can stay up to about 170 ms, so a full turn takes at least
          // 12 × 140 = 1680 ms.
          await Task.Delay(30);
        }
      }
      catch { }
    }
  }
}
