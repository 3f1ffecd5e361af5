/*
 * Builds a clickable rounded button from Xwt boxes rather than by subclassing a widget: callers
 * place Content, an outer VBox holding an inner box with the label and an optional icon. The
 * colour and enabled setters store a value and then recompute the look through UpdateColors, which
 * gives the outer and inner panels the same background. The Click event holds at most one handler.
 * That handler is attached to the inner panel, and on Mac also to the label and icon, only while
 * the button is enabled, so disabling the button detaches it and enabling it attaches it again.
 */
using System;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Widgets
{
    public class CustomButton
    {
        #region Config
        /// <summary>
        /// Opacity applied to the whole outer panel while the button is disabled; EnabledAlpha
        /// restores it to full.
        /// </summary>
        private const double DisabledAlpha = 0.3;
        private const double EnabledAlpha = 1;

        private static bool IsMac => Toolkit.CurrentEngine.Type == ToolkitType.XamMac;
        #endregion

        #region Fields

        private bool _isEnabled = true;
        private Color _labelColor = Resources.DarkGreyColor;
        private Color _background = Resources.YellowColor;
        private Color? _frameColor;

        /// <summary>
        /// Holds the single Click subscriber; adding a second handler replaces the first rather
        /// than combining the two.
        /// </summary>
        private EventHandler<ButtonEventArgs> _click;

        /// <summary>
        /// btnPanel is the outer VBox returned by Content and carries the margins, size and frame;
        /// innerPanel sits inside it with a 1-unit margin on each side.
        /// </summary>
        Box btnPanel;
        Box innerPanel;
        Label label;

        #endregion

        #region General

        /// <summary>
        /// Callers must add this widget to their layout, because the CustomButton object is not
        /// itself a widget.
        /// </summary>
        public Widget Content => btnPanel;
        #endregion

        #region properties

        public string Text
        {
            get
            {
                return label.Text;
            }
            set
            {
                label.Text = value;
            }
        }

        public Font Font
        {
            get
            {
                return label.Font;
            }
            set
            {
                label.Font = value;
            }
        }

        public Color Background
        {
            get
            {
                return _background;
            }

            set
            {
                SetBackground(value);
            }
        }

        public Color LabelColor
        {
            get
            {
                return _labelColor;
            }

            set
            {
                SetLabelColor(value);
            }
        }

        public Color? FrameColor
        {
            get
            {
                return _frameColor;
            }

            set
            {
                SetFrameColor(value);
            }
        }

        public double MarginTop
        {
            get
            {
                return btnPanel.MarginTop;
            }

            set
            {
                btnPanel.MarginTop = value;
            }
        }

        public double MarginBottom
        {
            get
            {
                return btnPanel.MarginBottom;
            }

            set
            {
                btnPanel.MarginBottom = value;
            }
        }

        public double MarginRight
        {
            get
            {
                return btnPanel.MarginRight;
            }

            set
            {
                btnPanel.MarginRight = value;
            }
        }

        public double MarginLeft
        {

            get
            {
                return btnPanel.MarginLeft;
            }

            set
            {
                btnPanel.MarginLeft = value;
            }
        }

        public WidgetSpacing Margin
        {
            get
            {
                return btnPanel.Margin;
            }

            set
            {
                btnPanel.Margin = value;
            }
        }

        /// <summary>
        /// The getter returns MinWidth. The setter makes the inner panel 2 units narrower to allow
        /// for its 1-unit margin on each side: a Width of 200 gives an inner width of 198.
        /// </summary>
        public double Width
        {
            get
            {
                return btnPanel.MinWidth;
            }

            set
            {
                btnPanel.MinWidth = value;
                btnPanel.WidthRequest = value;

                if (innerPanel == null)
                    return;

                innerPanel.MinWidth = value - 2;
                innerPanel.WidthRequest = value - 2;
            }
        }

        /// <summary>
        /// The label gets the full height so its text centres vertically, while the inner panel is
        /// 2 units shorter for the same margin reason as Width.
        /// </summary>
        public double Height
        {
            get
            {
                return btnPanel.MinHeight;
            }

            set
            {
                btnPanel.MinHeight = value;
                btnPanel.HeightRequest = value;

                label.MinHeight = value;
                label.HeightRequest = value;

                if (innerPanel == null)
                    return;

                innerPanel.MinHeight = value - 2;
                innerPanel.HeightRequest = value - 2;
            }
        }

        public Boolean ExpandHorizontal
        {
            get
            {
                return btnPanel.ExpandHorizontal;
            }

            set
            {
                btnPanel.ExpandHorizontal = value;
            }
        }

        public Boolean ExpandVertical
        {
            get
            {
                return btnPanel.ExpandVertical;
            }

            set
            {
                btnPanel.ExpandVertical = value;
            }
        }

        public Boolean Visible
        {
            get
            {
                return btnPanel.Visible;
            }

            set
            {
                btnPanel.Visible = value;
            }
        }

        /// <summary>
        /// Fixed at construction; RepackWidgets packs the label only when this is true.
        /// </summary>
        public Boolean ShowLabel { get; }

        public Boolean IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                SetEnabled(value);
            }
        }

        private Widget icon;

        /// <summary>
        /// The setter accepts a replacement only when the constructor was given an icon, and it
        /// rejects null. Only the field changes here, and nothing is repacked.
        /// </summary>
        public Widget Icon
        {
            get
            {
                return icon;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentException("Icon can't be null");
                }
                if (icon == null)
                {
                    throw new ArgumentException("Icon wasn't created on button creation, can't be changed");
                }
                icon = value;
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Add and remove go through AddClick and RemoveClick, so the event keeps at most one
        /// handler, and a remove clears it whatever delegate is passed.
        /// </summary>
        public event EventHandler<ButtonEventArgs> Click
        {
            add
            {
                AddClick(value);
            }

            remove
            {
                RemoveClick(value);
            }
        }
        #endregion

        public CustomButton(Widget icon = null, bool showLabel = true)
        {
            ShowLabel = showLabel;

            // Defaults are a 264 by 60 minimum size, with margins of left 53, top 72, right 53 and
            // bottom 18, since WidgetSpacing takes left, top, right, bottom.
            btnPanel = new VBox
            {
                Margin = new WidgetSpacing(53, 72, 53, 18),
                BackgroundCornerRadius = 5,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                MinHeight = 60,
                MinWidth = 264,
                Cursor = CursorType.Hand
            };

            label = new Label
            {
                Text = "",
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontMontserrat16,
                MinHeight = 60,
                ExpandHorizontal = true
            };

            // An HBox is used only when both an icon and a label are shown, placing them side by
            // side with the given margins; otherwise a VBox holds the label or the icon on its
            // own.
            if (icon != null && showLabel)
            {
                innerPanel = new HBox();
                label.MarginLeft = 12;
                label.MarginRight = 4;
                icon.MarginRight = 12;
            }
            else
            {
                innerPanel = new VBox();
            }

            innerPanel.Margin = new WidgetSpacing(1, 1, 1, 1);
            innerPanel.BackgroundCornerRadius = 5;
            innerPanel.HorizontalPlacement = WidgetPlacement.Center;
            innerPanel.VerticalPlacement = WidgetPlacement.Center;
            innerPanel.ExpandHorizontal = true;
            innerPanel.ExpandVertical = true;
            // These minimums are 2 less than the outer 60 by 264, which matches the 1-unit margin
            // on each side.
            innerPanel.MinHeight = 58;
            innerPanel.MinWidth = 262;

            btnPanel.PackStart(innerPanel);

            if (icon != null)
            {
                this.icon = icon;
            }
            btnPanel.ButtonPressed += BtnPanel_ButtonPressed;

            // Must run after innerPanel and label exist, because it sets their colours; with no
            // Click handler yet, it only applies the cursor and the colours.
            UpdateEnabled();
            RepackWidgets();
        }

        private void RepackWidgets()
        {
            innerPanel.Remove(label);
            if (icon != null)
            {
                innerPanel.Remove(icon);
            }

            if (ShowLabel)
            {
                innerPanel.PackStart(label);
            }

            if (icon != null)
            {
                if (ShowLabel)
                {
                    // With a label shown, the icon is packed at the end of the HBox, to the right
                    // of the label.
                    innerPanel.PackEnd(icon);
                }
                else
                {
                    // An icon shown alone is centred and stretched to Height. Height is read
                    // during construction, so it is 60 here.
                    icon.HorizontalPlacement = WidgetPlacement.Center;
                    icon.VerticalPlacement = WidgetPlacement.Center;
                    icon.MinHeight = Height;
                    icon.ExpandVertical = true;
                    innerPanel.PackStart(icon);
                }
            }
        }

        private void BtnPanel_ButtonPressed(object sender, ButtonEventArgs e)
        {
        }

        #region actions

        private void SetEnabled(bool isEnabled)
        {
            _isEnabled = isEnabled;
            UpdateEnabled();
        }

        private void UpdateEnabled()
        {
            // A disabled button shows an arrow cursor as well as the reduced opacity.
            btnPanel.Cursor = _isEnabled
                ? CursorType.Hand
                : CursorType.Arrow;

            UpdateColors();
            // Runs after the colours and either re-attaches or detaches the Click handler to match
            // the new enabled state.
            UpdateClick();
        }

        private void SetBackground(Color background)
        {
            _background = background;
            UpdateColors();
        }

        private void SetFrameColor(Color? frameColor)
        {
            _frameColor = frameColor;
            UpdateColors();
        }

        private void SetLabelColor(Color labelColor)
        {
            _labelColor = labelColor;
            UpdateColors();
        }

        private void UpdateColors()
        {
            btnPanel.Opacity = _isEnabled
                ? EnabledAlpha
                : DisabledAlpha;

            // Both panels always receive the same background colour.
            btnPanel.BackgroundColor = innerPanel.BackgroundColor = _background;

            // Only a non-null frame colour is applied; a null value leaves btnPanel's frame colour
            // as it was.
            if (_frameColor.HasValue)
            {
                btnPanel.FrameColor = _frameColor.Value;
            }

            label.TextColor = _labelColor;
        }

        private void AddClick(EventHandler<ButtonEventArgs> value)
        {
            // The old handler is detached from every widget before the new one takes its place.
            if (_click != null)
                RemoveClick(_click);

            _click = value;
            UpdateClick();
        }

        private void RemoveClick(EventHandler<ButtonEventArgs> value)
        {
            // The stored handler is unsubscribed before it is cleared; the value passed in is not
            // compared with it.
            UnsubscribeButtonPressed();
            _click = null;
        }

        private void UpdateClick()
        {
            // With no handler there is nothing to attach or detach, so toggling IsEnabled before
            // any Click subscription only changes the look.
            if (_click == null)
                return;

            // Unsubscribing before subscribing means repeated enable calls never attach the
            // handler twice: setting IsEnabled to true twice leaves one subscription.
            UnsubscribeButtonPressed();

            if (_isEnabled)
                SubscribeButtonPressed();
        }

        private void UnsubscribeButtonPressed()
        {
            // Removing a delegate that is not attached has no effect on a C# event, so this may be
            // called whether or not the handler is attached.
            innerPanel.ButtonPressed -= _click;

            // On the Mac engine the label and icon swallow presses, so they carry the handler as
            // well.
            if (IsMac)
            {
                if (label != null)
                {
                    label.ButtonPressed -= _click; ;
                }
                if (icon != null)
                {
                    icon.ButtonPressed -= _click;
                }
            }
        }

        private void SubscribeButtonPressed()
        {
            // Mirrors UnsubscribeButtonPressed widget for widget, so every attach has a matching
            // detach.
            innerPanel.ButtonPressed += _click;

            if (IsMac)
            {
                if (label != null)
                {
                    label.ButtonPressed += _click;
                }
                if (icon != null)
                {
                    icon.ButtonPressed += _click;
                }
            }
        }
        #endregion
    }
}
