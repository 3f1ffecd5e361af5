/*
 * A coloured horizontal banner with a report icon on the left, a wrapped message in the middle and
 * a button on the right that runs the caller's action. It starts hidden, so the owner must set
 * Visible to show it. The constructor validates every input before building any child widget, and
 * Dispose unhooks the button handler.
 */
using Xwt;
using Xwt.Drawing;
using System;

namespace Ralmetra.Kindle.Common.Widgets
{
    public class LongMessageActionBox : HBox
    {
        private const int MessageBoxMinHeight = 96;

        private const int ButtonHeight = 48;

        private const int ButtonWidth = 170;

        private const int LabelVerticalMargin = 20;

        private const int LeftImageMargin = 20;

        private const int ImageVerticalMargin = 34;

        private const int ControlBigRightMargin = 16;

        private const int ControlSmallRightMargin = 5;

        private const int ButtonVerticalMargin = 24;

        /// <summary>
        /// Built from the constants above: the image sits 20 from the left edge, 34 above and
        /// below, with 16 to its right.
        /// </summary>
        private readonly WidgetSpacing _imageMargin = new WidgetSpacing(LeftImageMargin, ImageVerticalMargin,
            ControlBigRightMargin, ImageVerticalMargin);

        private readonly WidgetSpacing _labelMargin = new WidgetSpacing(0, LabelVerticalMargin,
            ControlSmallRightMargin, LabelVerticalMargin);

        private readonly WidgetSpacing _buttonMargin = new WidgetSpacing(0, ButtonVerticalMargin,
            ControlBigRightMargin, ButtonVerticalMargin);

        private readonly Action _action;

        private readonly CustomButton _button;

        /// <summary>
        /// Message and button text must contain non-whitespace characters, minWidth must be above
        /// zero and action non-null; otherwise an exception is thrown before any widget is created.
        /// </summary>
        public LongMessageActionBox(string messageText, string buttonText, Xwt.Drawing.Color backgroundColor, double minWidth, Action action)
        {
            if (string.IsNullOrWhiteSpace(messageText))
            {
                throw new ArgumentException(nameof(messageText));
            }

            if (string.IsNullOrWhiteSpace(buttonText))
            {
                throw new ArgumentException(nameof(buttonText));
            }

            if (minWidth <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(minWidth));
            }

            _action = action ?? throw new ArgumentNullException(nameof(action));

            ExpandHorizontal = true;
            MinWidth = minWidth;
            BackgroundColor = backgroundColor;
            MinHeight = MessageBoxMinHeight;
            HorizontalPlacement = WidgetPlacement.Center;
            VerticalPlacement = WidgetPlacement.Center;
            // Hidden on creation; showing the banner is left to the owner.
            Visible = false;

            var image = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("report.png")))
            {
                Margin = _imageMargin,
                HorizontalPlacement =  WidgetPlacement.Center
            };
            PackStart(image);

            // The label requests a width of 500 and a height of 96, matching the box minimum; long
            // text wraps at words and then characters.
            var label = new Label
            {
                Margin = _labelMargin,
                Text = messageText,
                HorizontalPlacement = WidgetPlacement.Center,
                Wrap = WrapMode.WordAndCharacter,
                Font = Resources.FontArial14,
                WidthRequest = 500,
                HeightRequest = MessageBoxMinHeight,
                TextColor = Resources.WhiteColor
            };
            PackStart(label);

            _button = new CustomButton(null, true)
            {
                Margin = _buttonMargin,
                Height = ButtonHeight,
                Width = ButtonWidth,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,

                Text = buttonText,
                Background = Resources.RedColor,
                FrameColor = Resources.WhiteColor,
                LabelColor = Resources.WhiteColor
            };

            _button.Click += OnButtonClicked;
            // PackEnd places the button at the right edge, after the image and label packed from
            // the left.
            PackEnd(_button.Content);
        }

        /// <summary>
        /// Runs the action for any pointer button; there is no left-button check here.
        /// </summary>
        private void OnButtonClicked(object sender, ButtonEventArgs e)
        {
            _action();
        }

        /// <summary>
        /// Only the managed path unhooks the handler; the base disposal runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {   
                _button.Click -= OnButtonClicked;
            }

            base.Dispose(disposing);
        }
    }
}
