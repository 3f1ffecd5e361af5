/*
 * Shows a fixed 800 by 600 window asking the user to attach a device, with an image, a heading,
 * two lines of text and a bottom pane holding Next and Skip buttons. The view reports the user's
 * choice only through its two events. Closing the window in any way raises OnCancelClicked. Skip
 * reaches the same event by closing the window itself with the close handler detached. A left
 * click on Next raises OnNextClicked without closing anything, so subscribers decide what follows.
 */
using System;
using Xwt;
using Ralmetra.Kindle.Common.Widgets;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    public class AttachKindleView : ViewBase
    {
        /// <summary>
        /// Raised on a left click of Next; the window stays open.
        /// </summary>
        public event Action OnNextClicked;

        /// <summary>
        /// Raised on Skip and on any other close of the window, once for each of those paths.
        /// </summary>
        public event Action OnCancelClicked;

        /// <summary>
        /// Each call replaces Window with a new one and subscribes to its Closed event again.
        /// </summary>
        public void Show()
        {
            Window = new Window
            {
				Title = global::Ralmetra.Kindle.Resources.TextResources.CommonWindowTitle,
                Width = 800,
                Height = 600,
                Icon = favIcon,
                Resizable = false,
                Padding = new WidgetSpacing(0, 0, 0, 0)
            };

            var container = new VBox
            {
                MinWidth = 800,
                MinHeight = 600
            };

            // The image is loaded from an embedded resource by name, so renaming that resource
            // breaks this lookup.
            var usbImage = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("usb.png")))
            {
                Margin = new WidgetSpacing(0, 50, 0, 0),
                HorizontalPlacement = WidgetPlacement.Center
            };
            container.PackStart(usbImage);

            var attachKindleLabel = new Label
            {
                Margin = new WidgetSpacing(0, 50, 0, 25),
				Text = global::Ralmetra.Kindle.Resources.TextResources.AttachKindle,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontMontserrat24,
                TextColor = Resources.DarkGreyColor
            };

            // On macOS the heading gets a minimum height of 45, the only platform-specific layout
            // step in this view.
            if (IsMac)
            {
                attachKindleLabel.MinHeight = 45;
            }

            container.PackStart(attachKindleLabel);

            container.PackStart(new Label
            {
                Margin = new WidgetSpacing(0, 0, 0, 10),
				Text = global::Ralmetra.Kindle.Resources.TextResources.AttachKindleText1,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontArial18,
                TextColor = Resources.GreyColor
            });

            container.PackStart(new Label
            {
				Text = global::Ralmetra.Kindle.Resources.TextResources.AttachKindleText2,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontArial18,
                TextColor = Resources.GreyColor
            });

            // The pane is later added with PackEnd, so it sits at the bottom of the window below
            // the labels.
            var pane = new HBox
            {
                MinHeight = 96,
                BackgroundColor = Resources.GreyWhiteColor,
                ExpandHorizontal = true,
                VerticalPlacement = WidgetPlacement.Center
            };

            var nextButton = new CustomButton(null, true)
            {
                Margin = new WidgetSpacing(0, 0, 42, 0),
                Height = 48,
                Width = 173,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,

				Text = global::Ralmetra.Kindle.Resources.TextResources.Next,
                Background = Resources.GreenColor,
                FrameColor = Resources.GreenColor,
                LabelColor = Resources.WhiteColor
            };
            nextButton.Click += NextBtn_Click;
            // PackEnd fills from the right edge inward, so Next, packed first, is rightmost with a
            // 42 right margin, and Skip sits to its left.
            pane.PackEnd(nextButton.Content);

            var skipButton = new CustomButton(null, true)
            {
                Margin = new WidgetSpacing(0, 0, 20, 0),
                Height = 48,
                Width = 173,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,

				Text = global::Ralmetra.Kindle.Resources.TextResources.Skip,
                Background = Resources.GreyWhiteColor,
                FrameColor = Resources.GreyColor,
                LabelColor = Resources.DarkGreyColor
            };
            skipButton.Click += SkipBtn_Click;
            pane.PackEnd(skipButton.Content);

            container.PackEnd(pane);

            // Closing the window by any means raises OnCancelClicked; Skip detaches this handler
            // and raises it once itself.
            Window.Closed += Window_Closed;
            Window.Content = container;
            Window.Show();
            Report("label");
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke();
        }

        /// <summary>
        /// MarkInteraction runs for every pointer button, while the event fires only for the left
        /// one.
        /// </summary>
        private void NextBtn_Click(object sender, ButtonEventArgs e)
        {
            if (e.Button == PointerButton.Left)
            {
                OnNextClicked?.Invoke();
            }
            MarkInteraction();
        }

        /// <summary>
        /// Uses the same left-button rule as Next, and MarkInteraction again runs for any button.
        /// After Skip, the handler stays detached, so nothing else on this window raises
        /// OnCancelClicked.
        /// </summary>
        private void SkipBtn_Click(object sender, ButtonEventArgs e)
        {
            if (e.Button == PointerButton.Left)
            {
                // Close would raise Window_Closed, which raises OnCancelClicked, so the handler is
                // detached first and the call below raises it once on Skip.
                Window.Closed -= Window_Closed;
                Close();
                OnCancelClicked?.Invoke();
            }
            MarkInteraction();
        }
        public AttachKindleView(Image favIcon) : base(favIcon)
        {
        }
    }
}
