/*
 * Shows a small modal-looking message window with an error image, the given text and an OK button.
 * ShowMessage builds a new window on each call and passes the text to the inherited Report.
 * Clicking OK closes the window and disposes the whole view, including the image handed to the
 * constructor, so one instance serves one message.
 */
namespace Ralmetra.Kindle.Common.Views
{
    using System;
    using Reporting.Model.Data;
    using Ralmetra.Kindle.Resources;
    using Xwt;
    using Xwt.Drawing;

    public class ErrorView : ViewBase
    {
        private readonly Image errorImage;
        private Window errorWindow;

        /// <summary>
        /// After the base cleanup, this releases the window built by ShowMessage and the error
        /// image, which this view owns once it is passed to the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                errorWindow?.Dispose();
                errorImage?.Dispose();
            }
        }

        public ErrorView(Image fav, Image errorImage) : base(fav)
        {
            this.errorImage = errorImage;
        }

        public void ShowMessage(string text)
        {
            // macOS uses a larger 400×200 window; elsewhere it is 300×80.
            errorWindow = new Window
            {
                Title = TextResources.MessageWindowTitle,
                Width = IsMac ? 400 : 300,
                Height = IsMac ? 200 : 80,
                Icon = favIcon,
                Resizable = false,
                Padding = new WidgetSpacing(0, 0, 0, 0)
            };

            VBox mainPanel = new VBox
            {
                BackgroundColor = Resources.WhiteColor,
                Opacity = 1,
                MinWidth = IsMac ? 400 : 300,
                MinHeight = IsMac ? 200 : 80
            };

            // On macOS the panel also gets explicit size requests matching its minimums.
            if (IsMac)
            {
                mainPanel.WidthRequest = 400;
                mainPanel.HeightRequest = 200;
            }

            HBox contentPanel = new HBox
            {
                Opacity = 1,
                MinWidth = IsMac ? 400 : 300
            };

            if (IsMac)
            {
                contentPanel.WidthRequest = 200;
            }

            ImageView img = new ImageView
            {
                MinWidth = 40,
                MinHeight = 40,
                Margin = new WidgetSpacing(20, 20, 10, 0),
                Image = errorImage
            };
            contentPanel.PackStart(img);

            var descriptionLabel = new Label
            {
                Margin = new WidgetSpacing(0, 25, 0, 0),
                Text = text
            };

            // Only on macOS is the label given a fixed 300×200 area with word wrapping, so long
            // text breaks into lines there.
            if (IsMac)
            {
                descriptionLabel.MinWidth = 300;
                descriptionLabel.WidthRequest = 300;
                descriptionLabel.MinHeight = 200;
                descriptionLabel.HeightRequest = 200;
                descriptionLabel.Wrap = WrapMode.Word;
            }

            contentPanel.PackStart(descriptionLabel);

            mainPanel.PackStart(contentPanel);

            // Margins are left, top, right, bottom: 120 on each side leaves the button about 60
            // wide in the 300-wide window.
            var button = new Xwt.Button
            {
                Label = TextResources.Ok,
                Margin = new WidgetSpacing(120, 15, 120, 20)
            };
            button.Clicked += Exit_Clicked;
            mainPanel.PackStart(button);

            errorWindow.Content = mainPanel;
            errorWindow.Show();
            Report(text);
        }

        /// <summary>
        /// Closes the window and then disposes the view, which disposes the window a second time
        /// through Dispose and also frees the error image.
        /// </summary>
        private void Exit_Clicked(object sender, EventArgs e)
        {
            errorWindow.Close();
            Dispose();
        }
    }
}
