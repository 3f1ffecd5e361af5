/*
 * Builds a small white clickable tag showing grey text followed by a close image; a press anywhere
 * on it runs the callback given to the constructor. The constructor styles the box, creates both
 * children, wires the press handlers, then packs the label before the image. Dispose removes the
 * same handlers the constructor added, repeating the Mac check so the two sets match.
 */
using System;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Widgets
{
    public class Chip : HBox
    {
        #region Config
        /// <summary>
        /// Loaded from the Content resources through ImagesReciever, so the file must be embedded
        /// there.
        /// </summary>
        private const string CloseImage = "ic_small_close.png";
        private const int Height = 20;
        /// <summary>
        /// Equal to Height, so the 20 by 20 close image fills the chip's full height.
        /// </summary>
        private const int ImageSize = 20;
        private const int MarginFromRight = 10;

        /// <summary>
        /// True on the Mac engine; there child widgets get their own press handlers below.
        /// </summary>
        private static bool IsMac => Toolkit.CurrentEngine.Type == ToolkitType.XamMac;
        #endregion

        #region Fields
        private readonly Action _onPressed;

        private readonly Label _label;
        private readonly ImageView _image;
        #endregion

        #region Init
        public Chip(string text, Action onPressed)
        {
            // Empty text is rejected as well as null, so every chip has a non-empty label.
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException(@"Value cannot be null or empty.", nameof(text));

            // Null is rejected here, so OnPressed can invoke the callback without a check.
            _onPressed = onPressed ?? throw new ArgumentNullException(nameof(onPressed));

            BackgroundColor = Resources.WhiteColor;
            Cursor = CursorType.Hand;
            HeightRequest = Height;
            MarginRight = MarginFromRight;

            _label = CreateLabel(text);
            _image = CreateImageView();

            // On Mac a press on the label or image does not reach the box handler, so the
            // children are subscribed too.
            ButtonPressed += OnPressed;

            if (IsMac)
            {
                _label.ButtonPressed += OnPressed;
                _image.ButtonPressed += OnPressed;
            }

            // This packing order puts the close image to the right of the label.
            PackStart(_label);
            PackStart(_image);
        }

        private static Label CreateLabel(string text)
        {
            return new Label
            {
                Text = text,
                HorizontalPlacement = WidgetPlacement.Start,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontArial12,
                TextColor = Resources.GreyColor,
                HeightRequest = Height
            };
        }

        private static ImageView CreateImageView()
        {
            return new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage(CloseImage)))
            {
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                HeightRequest = ImageSize,
                WidthRequest = ImageSize
            };
        }
        #endregion

        #region Action handlers
        /// <summary>
        /// Sender and arguments are ignored, so a press on the box, the label or the image runs the
        /// same callback.
        /// </summary>
        private void OnPressed(object sender, ButtonEventArgs e)
        {
            _onPressed.Invoke();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ButtonPressed -= OnPressed;

                if (IsMac)
                {
                    _label.ButtonPressed -= OnPressed;
                    _image.ButtonPressed -= OnPressed;
                }
            }

            base.Dispose(disposing);
        }
    }
}
