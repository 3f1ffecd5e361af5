/*
 * A square 38-pixel white button showing one embedded image that works as a toggle: each press
 * flips an internal flag and passes the new value to the callback. ResetButton clears the flag
 * without notifying, so the next press reports true again. Presses come from the inner box, and on
 * XamMac from the image too; Dispose removes those same subscriptions.
 */
using System;
using Ralmetra.Kindle.Resources;

namespace Ralmetra.Kindle.Common.Widgets
{
  public class ImageButton : Xwt.HBox
  {
    private const int ImageMargin = 10;

    private const int ButtonSize = 38;
    private const int ImageSize = 20;

    private readonly Action<bool> _onPressed;
    private readonly Xwt.ImageView _image;
    private readonly Xwt.HBox _content;

    private bool _isPressed;

    private static bool IsMac => Xwt.Toolkit.CurrentEngine.Type == Xwt.ToolkitType.XamMac;

    public ImageButton(string imageName, Action<bool> onPressed)
    {
      // A null or empty name fails here, before any image lookup.
      if (string.IsNullOrEmpty(imageName))
      {
        throw new ArgumentException("Value cannot be null or empty.", nameof(imageName));
      }

      _onPressed = onPressed ?? throw new ArgumentNullException(nameof(onPressed));

      Xwt.Drawing.Image image = Xwt.Drawing.Image.FromStream(ImagesReciever.GetEmbeddedImage(imageName));

      // A null image raises an exception, so the button is never built without a picture.
      if (image == null)
      {
        throw new ArgumentNullException($"Cannot find {imageName} in embedded images!");
      }

      _image = CreateImageView(image);

      _content = CreateContent();

      HeightRequest = ButtonSize;
      WidthRequest = ButtonSize;
      BackgroundColor = Resources.WhiteColor;
      Cursor = Xwt.CursorType.Hand;

      _content.ButtonPressed += OnPressed;

      if (IsMac)
      {
        _image.ButtonPressed += OnPressed;
      }

      _content.PackStart(_image, true);

      PackStart(_content, true);
    }

    /// <summary>
    /// A 20-pixel image centered with a 10-pixel margin on every side.
    /// </summary>
    private static Xwt.ImageView CreateImageView(Xwt.Drawing.Image image)
    {
      return new Xwt.ImageView()
      {
        HorizontalPlacement = Xwt.WidgetPlacement.Center,
        VerticalPlacement = Xwt.WidgetPlacement.Center,
        HeightRequest = ImageSize,
        WidthRequest = ImageSize,
        Margin = new Xwt.WidgetSpacing(
          ImageMargin,
          ImageMargin,
          ImageMargin,
          ImageMargin),
        Image = image
      };
    }

    private static Xwt.HBox CreateContent()
    {
      return new Xwt.HBox()
      {
        BackgroundColor = Resources.WhiteColor
      };
    }

    /// <summary>
    /// Example: two presses report true, then false.
    /// </summary>
    private void OnPressed(object sender, Xwt.ButtonEventArgs e)
    {
      _isPressed = !_isPressed;
      _onPressed(_isPressed);
    }

    public void ResetButton()
    {
      _isPressed = false;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _content.ButtonPressed -= OnPressed;

        if (IsMac)
        {
          _image.ButtonPressed -= OnPressed;
        }
      }

      base.Dispose(disposing);
    }
  }
}
