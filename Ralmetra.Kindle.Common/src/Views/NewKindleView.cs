/*
 * Asks whether a newly detected device, held in Device, should be added, using a window with an
 * icon, a message and Add and Ignore buttons. Show builds and displays the window each time it is
 * called. When no message is given, the NewKindleDetected resource text is used both in the label
 * and in the Report call. The view never acts on the device itself. A left click on Add raises
 * YesClicked and a left click on Ignore raises NoClicked, leaving the decision to subscribers.
 * Every click, with any button, ends with MarkInteraction.
 */
using System;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.UsbCommon;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    public class NewKindleView : ViewBase
    {
        /// <summary>
        /// Set by the constructor and open to outside assignment. Subscribers can reach it through
        /// the sender passed with YesClicked or NoClicked, which is this view.
        /// </summary>
        public IMountedDevice Device { get; set; }
        public event EventHandler YesClicked;
        public event EventHandler NoClicked;

        public void Show(string message = null)
        {
            Window = new Window()
            {
                Title = TextResources.CommonWindowTitle,
                Width = 500,
                Height = 340,
                Icon = favIcon,
                Resizable = false
            };

            Window.Padding = new WidgetSpacing();

            var mainVBox = new VBox() { MinWidth = 500, MinHeight = 340 };

            var iconImageView = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("report_large.png")).WithSize(64, 64))
            {
                Margin = new WidgetSpacing(0, 43, 0, 28),
                HorizontalPlacement = WidgetPlacement.Center,
                MinWidth = 60,
                MinHeight = 60,
            };

            mainVBox.PackStart(iconImageView);

            var warnLabel = new Label
            {
                Margin = new WidgetSpacing(24, 0, 24, 0),
                Text = message ?? TextResources.NewKindleDetected,
                HorizontalPlacement = WidgetPlacement.Start,
                Font = Resources.FontArial16,
                TextColor = Resources.GreyColor,
                Wrap = WrapMode.Word
            };


            mainVBox.PackStart(warnLabel);
            // Both buttons are packed at the end, so Add, packed first, sits at the far right with
            // Ignore to its left.
            var buttonBox = new HBox()
            {
                ExpandHorizontal = true,
                VerticalPlacement = WidgetPlacement.Center,
            };

            var addButton = new CustomButton(showLabel: true)
            {
                Margin = new WidgetSpacing(0, 0, 32, 27),
                Height = 48,
                Width = 227,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,
                Text = TextResources.Add,
                Background = Resources.YellowColor,
                FrameColor = Resources.YellowColor,
                LabelColor = Resources.DarkGreyColor
            };

            addButton.Click += AddBtn_Click;

            buttonBox.PackEnd(addButton.Content);

            var ignoreButton = new CustomButton(showLabel: true)
            {
                Margin = new WidgetSpacing(28, 0, 10, 27),
                Height = 48,
                Width = 202,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,
                Text = TextResources.Ignore,
                Background = Resources.WhiteColor,
                FrameColor = Resources.GreyColor,
                LabelColor = Resources.GreyColor
            };

            ignoreButton.Click += IgnoreBtn_Click;

            buttonBox.PackEnd(ignoreButton.Content);
            mainVBox.PackEnd(buttonBox);

            Window.Content = mainVBox;

            Window.Show();
            Report(message ?? TextResources.NewKindleDetected);
        }


        private void IgnoreBtn_Click(object sender, ButtonEventArgs e)
        {
            if (e.Button == PointerButton.Left)
            {
                // The event is raised only for the left button, but MarkInteraction below runs for
                // any button.
                NoClicked?.Invoke(this, new EventArgs());
            }
            MarkInteraction();
        }

        private void AddBtn_Click(object sender, ButtonEventArgs e)
        {
            if (e.Button == PointerButton.Left)
            {
                YesClicked?.Invoke(this, new EventArgs());
            }
            MarkInteraction();
        }

        /// <summary>
        /// The constructor only stores the device. Show must be called to build and display the
        /// window.
        /// </summary>
        public NewKindleView(Image favIcon, IMountedDevice device) : base(favIcon)
        {
            Device = device;
        }
    }
}
