/*
 * Shows a fixed-size, non-resizable message window with an icon, a word-wrapped text and a single
 * OK button, and keeps a static reference to the most recently constructed instance. Constructing
 * a new instance first calls CloseMessage, which closes and disposes the instance recorded before
 * it, so each new message replaces the previous one. ShowMessage builds the widget tree, shows the
 * window and then passes the message to Report. A left click on OK calls Close.
 */
using System;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Resources;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    public class MessageView : ViewBase
    {
        /// <summary>
        /// Shared across all instances. The constructor sets it and CloseMessage reads it. It is
        /// not reset to null after closing.
        /// </summary>
        private static MessageView _previousMessageView;

        public MessageView(Image favIcon) : base(favIcon)
        {
            // Runs before the assignment below, so the previous view is closed and not this one.
            CloseMessage();

            _previousMessageView = this;
        }

        public static void CloseMessage()
        {
            if (_previousMessageView != null)
            {
                // Any exception from Close or Dispose is swallowed, so a failure there never
                // reaches the constructor or other callers.
                try
                {
                    _previousMessageView.Close();
                    _previousMessageView.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        public void ShowMessage(string message)
        {
            Window = new Window()
            {
                Title = TextResources.CommonWindowTitle,
                Width = 500,
                Height = 340,
                Icon = this.favIcon,
                Resizable = false
            };

            Window.Padding = new WidgetSpacing();

            // On Mac the box is 40 pixels taller than the 340 window height set above, and it also
            // gets an explicit width request of 500.
            var mainVBox = new VBox() { MinWidth = 500, MinHeight = IsMac ? 380 : 340 };
            if (IsMac)
                mainVBox.WidthRequest = 500;

            var imageView = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("report_large.png")).WithSize(64, 64))
            {
                Margin = IsMac ? new WidgetSpacing(0, 53, 0, 8) : new WidgetSpacing(0, 43, 0, 28),
                HorizontalPlacement = WidgetPlacement.Center,
                MinWidth = 60,
                MinHeight = 60,
            };

            mainVBox.PackStart(imageView);

            var infoLabel = new Label
            {
                Margin = new WidgetSpacing(24, 0, 24, 0),
                Text = message,
                HorizontalPlacement = IsMac ? WidgetPlacement.Start : WidgetPlacement.Center,
                Font = Resources.FontArial16,
                TextColor = Resources.GreyColor,
                Wrap = WrapMode.Word
            };

            // On Mac the label is pinned to the top and given a fixed 400 by 130 area instead of
            // sizing to its text.
            if (IsMac)
            {
                infoLabel.VerticalPlacement = WidgetPlacement.Start;
                infoLabel.MinWidth = 400;
                infoLabel.WidthRequest = 400;
                infoLabel.MinHeight = 130;
                infoLabel.HeightRequest = 130;
            }

            mainVBox.PackStart(infoLabel);


            var buttonBox = new HBox()
            {
                ExpandHorizontal = true,
                VerticalPlacement = WidgetPlacement.Center,
                HorizontalPlacement = WidgetPlacement.Center
            };

            var okButton = new CustomButton(showLabel: true)
            {
                Margin = new WidgetSpacing(0, 0, 0, 27),
                Height = 48,
                Width = 227,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,
                Text = TextResources.Ok,
                Background = Resources.WhiteColor,
                FrameColor = Resources.GreyColor,
                LabelColor = Resources.GreyColor
            };

            okButton.Click += OkBtn_Click;

            buttonBox.PackEnd(okButton.Content);

            mainVBox.PackEnd(buttonBox);

            Window.Content = mainVBox;

            Window.Show();
            // Report gets the raw message text, and only after the window has been shown.
            Report(message);
        }

        private void OkBtn_Click(object sender, ButtonEventArgs e)
        {
            // Only the left pointer button closes the view. Other buttons are ignored.
            if (e.Button == PointerButton.Left)
            {
                Close();
            }
        }
    }
}
